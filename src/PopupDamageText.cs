/*
 * Animates a damage string one character per Text slot across five slots, through a state machine
 * run by Update. start() fills the slot strings, marks used slots READY and unused ones END, and
 * picks ANIME1 to ANIME5 by length. Update reveals slots left to right and bounces each up and
 * back. Once all five are END it pauses, fades every slot, clears the texts and runs the end
 * callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

public class PopupDamageText : MonoBehaviour {
  public Text Word1;
  public Text Word2;
  public Text Word3;
  public Text Word4;
  public Text Word5;
  string str1;
  string str2;
  string str3;
  string str4;
  string str5;
  float sleepTime;
  float delayAnimeTime1;
  float delayAnimeTime2;
  float delayAnimeTime3;
  float delayAnimeTime4;
  float delayAnimeTime5;
  UnityAction endAction;
  /// <summary>
  /// ANIME1 to ANIME5 give how many slots are in use; the rest are the phases after the bounce.
  /// </summary>
  enum POPUP_ANIME {
    ANIME1,
    ANIME2,
    ANIME3,
    ANIME4,
    ANIME5,
    SLEEP,
    FADEOUT,
    END,
    NONE,
  }
  /// <summary>
  /// READY waits to be shown, UP and DOWN are the bounce, END is finished or unused.
  /// </summary>
  enum WORD_ANIME {
    READY,
    UP,
    DOWN,
    END
  }

  WORD_ANIME WordAnime1 = WORD_ANIME.END;
  WORD_ANIME WordAnime2 = WORD_ANIME.END;
  WORD_ANIME WordAnime3 = WORD_ANIME.END;
  WORD_ANIME WordAnime4 = WORD_ANIME.END;
  WORD_ANIME WordAnime5 = WORD_ANIME.END;
  POPUP_ANIME animeStatus = POPUP_ANIME.NONE;

  void Update () {
    // The NONE return matters: the second switch has no NONE case, so without it the default
    // branch would clear the texts every frame.
    switch (animeStatus) {
    case POPUP_ANIME.NONE:
      return;
    case POPUP_ANIME.ANIME1:
    case POPUP_ANIME.ANIME2:
    case POPUP_ANIME.ANIME3:
    case POPUP_ANIME.ANIME4:
    case POPUP_ANIME.ANIME5:
      // Only one delay counter grows per frame, and each starts only after the one before passes
      // 0.03 seconds, so slot n shows after n such waits. Unused slots still take their turn, so a
      // single character in Word3 shows after three.
      if (delayAnimeTime1 > 0.03f) {
        if (WordAnime1 == WORD_ANIME.READY) {
          Word1.text = str1;
          WordAnime1 = WORD_ANIME.UP;
        }
        if (delayAnimeTime2 > 0.03f) {
          if (WordAnime2 == WORD_ANIME.READY) {
            Word2.text = str2;
            WordAnime2 = WORD_ANIME.UP;
          }
          if (delayAnimeTime3 > 0.03f) {
            if (WordAnime3 == WORD_ANIME.READY) {
              Word3.text = str3;
              WordAnime3 = WORD_ANIME.UP;
            }
            if (delayAnimeTime4 > 0.03f) {
              if (WordAnime4 == WORD_ANIME.READY) {
                Word4.text = str4;
                WordAnime4 = WORD_ANIME.UP;
              }
              if (delayAnimeTime5 > 0.03f) {
                if (WordAnime5 == WORD_ANIME.READY) {
                  Word5.text = str5;
                  WordAnime5 = WORD_ANIME.UP;
                }
              } else {
                delayAnimeTime5 += Time.deltaTime;
              }
            } else {
              delayAnimeTime4 += Time.deltaTime;
            }
          } else {
            delayAnimeTime3 += Time.deltaTime;
          }
        } else {
          delayAnimeTime2 += Time.deltaTime;
        }
      }
      else{
        delayAnimeTime1 += Time.deltaTime;
      }
      break;
    }

    // A READY slot passed here is not moved until the first switch sets it UP.
    switch (animeStatus) {
    case POPUP_ANIME.ANIME1:
      wordAnime(Word3, ref WordAnime3);
      break;
    case POPUP_ANIME.ANIME2:
      wordAnime(Word2, ref WordAnime2);
      wordAnime(Word3, ref WordAnime3);
      break;
    case POPUP_ANIME.ANIME3:
      wordAnime(Word2, ref WordAnime2);
      wordAnime(Word3, ref WordAnime3);
      wordAnime(Word4, ref WordAnime4);
      break;
    case POPUP_ANIME.ANIME4:
      wordAnime(Word1, ref WordAnime1);
      wordAnime(Word2, ref WordAnime2);
      wordAnime(Word3, ref WordAnime3);
      wordAnime(Word4, ref WordAnime4);
      break;
    case POPUP_ANIME.ANIME5:
      wordAnime(Word1, ref WordAnime1);
      wordAnime(Word2, ref WordAnime2);
      wordAnime(Word3, ref WordAnime3);
      wordAnime(Word4, ref WordAnime4);
      wordAnime(Word5, ref WordAnime5);
      break;
    case POPUP_ANIME.SLEEP:
      sleepTime += Time.deltaTime;

      if (sleepTime > 0.1f) {
        animeStatus = POPUP_ANIME.FADEOUT;
      }
      break;
    case POPUP_ANIME.FADEOUT:
      // Alpha falls by 0.1 per frame, not per second, so from full opacity the fade lasts about
      // ten frames.
      Word1.color = new Color(Word1.color.r,Word1.color.g,Word1.color.b,Word1.color.a - 0.1f);
      Word2.color = new Color(Word2.color.r,Word2.color.g,Word2.color.b,Word2.color.a - 0.1f);
      Word3.color = new Color(Word3.color.r,Word3.color.g,Word3.color.b,Word3.color.a - 0.1f);
      Word4.color = new Color(Word4.color.r,Word4.color.g,Word4.color.b,Word4.color.a - 0.1f);
      Word5.color = new Color(Word5.color.r,Word5.color.g,Word5.color.b,Word5.color.a - 0.1f);
      if (Word1.color.a <= 0 && Word2.color.a <= 0 && Word3.color.a <= 0 
          && Word4.color.a <= 0 && Word5.color.a <= 0) {
        animeStatus = POPUP_ANIME.END;
      }

      break;
    case POPUP_ANIME.END:
    default:
      Word1.text = string.Empty;
      Word2.text = string.Empty;
      Word3.text = string.Empty;
      Word4.text = string.Empty;
      Word5.text = string.Empty;

      // Status becomes NONE and the callback is cleared before it runs, so a callback that calls
      // start() again keeps the status and end callback that it sets.
      animeStatus = POPUP_ANIME.NONE;
      if (endAction != null) {
        UnityAction action = endAction;
        endAction = null;
        action();
      }
      break;
    }
  }

  /// <summary>
  /// Moves 5 units per frame. From y = 0, UP goes 5, 10, 15, then turns DOWN because 15 &gt; 10;
  /// DOWN goes 10, 5, 0, then marks END. The slot whose END completes all five starts SLEEP.
  /// </summary>
  void wordAnime(Text word, ref WORD_ANIME wordAnime) {
    float wordPos_y = word.transform.localPosition.y;
    if (wordAnime == WORD_ANIME.UP) {
      if (wordPos_y > 10) {
        wordAnime = WORD_ANIME.DOWN;
      }
      else {
        word.transform.localPosition = new Vector2 (word.transform.localPosition.x, word.transform.localPosition.y + 5);
      }
    }
    else if(wordAnime == WORD_ANIME.DOWN) {
      if (wordPos_y <= 0) {
        wordAnime = WORD_ANIME.END;
        if (WordAnime1 == WORD_ANIME.END && WordAnime2 == WORD_ANIME.END && WordAnime3 == WORD_ANIME.END 
            && WordAnime4 == WORD_ANIME.END && WordAnime5 == WORD_ANIME.END) {
          sleepTime = 0;
          animeStatus = POPUP_ANIME.SLEEP;
        }
      }else {
        word.transform.localPosition = new Vector2 (word.transform.localPosition.x, word.transform.localPosition.y - 5);
      }
    }
  }

  /// <summary>
  /// damage needs at least one character, since the shortest branch reads data[0]. Calling again
  /// mid-animation restarts it and replaces the pending callback.
  /// </summary>
  public void start(string damage, Color color, UnityAction endAction) {
    this.endAction = endAction;

    delayAnimeTime1 = 0;
    delayAnimeTime2 = 0;
    delayAnimeTime3 = 0;
    delayAnimeTime4 = 0;
    delayAnimeTime5 = 0;

    Word1.text = string.Empty;
    Word2.text = string.Empty;
    Word3.text = string.Empty;
    Word4.text = string.Empty;
    Word5.text = string.Empty;

    Word1.color = color;
    Word2.color = color;
    Word3.color = color;
    Word4.color = color;
    Word5.color = color;

    List<string> data = slice_digit (damage);

    WordAnime1 = WORD_ANIME.READY;
    WordAnime2 = WORD_ANIME.READY;
    WordAnime3 = WORD_ANIME.READY;
    WordAnime4 = WORD_ANIME.READY;
    WordAnime5 = WORD_ANIME.READY;

    // data is reversed, so its highest index is the first character: for "1234", data is 4, 3, 2,
    // 1 and Word1 to Word4 show 1, 2, 3, 4. With more than five characters only the last five
    // show: "123456" gives 23456.
    if (data.Count > 4) {
      str1 = data [4];
      str2 = data [3];
      str3 = data [2];
      str4 = data [1];
      str5 = data [0];

      animeStatus = POPUP_ANIME.ANIME5;

    } else if (data.Count > 3) {
      str1 = data [3];
      str2 = data [2];
      str3 = data [1];
      str4 = data [0];
      str5 = string.Empty;

      animeStatus = POPUP_ANIME.ANIME4;

      WordAnime5 = WORD_ANIME.END;
    } else if (data.Count > 2) {
      str1 = string.Empty;
      str2 = data [2];
      str3 = data [1];
      str4 = data [0];
      str5 = string.Empty;

      animeStatus = POPUP_ANIME.ANIME3;

      WordAnime1 = WORD_ANIME.END;
      WordAnime5 = WORD_ANIME.END;
    } else if (data.Count > 1) {
      str1 = string.Empty;
      str2 = data [1];
      str3 = data [0];
      str4 = string.Empty;
      str5 = string.Empty;

      animeStatus = POPUP_ANIME.ANIME2;

      WordAnime1 = WORD_ANIME.END;
      WordAnime4 = WORD_ANIME.END;
      WordAnime5 = WORD_ANIME.END;
    } else {
      str1 = string.Empty;
      str2 = string.Empty;
      str3 = data [0];
      str4 = string.Empty;
      str5 = string.Empty;

      animeStatus = POPUP_ANIME.ANIME1;

      WordAnime1 = WORD_ANIME.END;
      WordAnime2 = WORD_ANIME.END;
      WordAnime4 = WORD_ANIME.END;
      WordAnime5 = WORD_ANIME.END;
    }
  }

  /// <summary>
  /// Counts decimal digits by dividing by 10: 0 gives 1, 305 gives 3 (30, 3, 0), and a negative
  /// number skips the loop and gives 0.
  /// </summary>
  int digit_length(int num) {
    if (num == 0)
      return 1;
    int retNum = 0;
    
    while (num > 0) {
      num = num / 10;
      retNum ++;
    }
    return retNum;
  }

  /// <summary>
  /// Returns the characters in reverse as one-character strings: "-42" gives "2", "4", "-".
  /// Non-digits are kept.
  /// </summary>
  List<string> slice_digit(string num) {
    List<string>retList = new List<string>();

    for (int i=1; i <= num.Length; i++) {
      retList.Add (num [num.Length - i]+"");
    }

    return retList;
  }
}
