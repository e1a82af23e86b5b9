// Stand-in for Unity's social platform hook (UnityEngine.Social and UnityEngine.SocialPlatforms), written from what src/ and the Google Play Games stand-in call.
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		// The platform that Activate() installs; null until then.
		public static ISocialPlatform Active { get; set; }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ISocialPlatform { }
}
