/*
 * Builds a vertical list of pooled button cells under this object and hands them back to the pool
 * on clear. Each add call takes a cell from PrefabManager, resets it, parents it here and places
 * it at the given downward offset. cellList records every cell so that clearListDialog can release
 * all of them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// リストダイアログ
/// under the ModalDialogContents
/// </summary>
public class ListDialog : MonoBehaviour {

	private List<GameObject> cellList = new List<GameObject>();

	/// <summary>
	/// リストダイアログのクリア処理
	/// </summary>
	public void clearListDialog(){
		foreach(GameObject cell in cellList){
			PrefabManager.Instance.ReleaseGameObject(cell);
		}
		cellList.Clear();
	}

	//各ボタンの生成
	public ImageTextButtonListCell addImageTextButtonListCell(float listHeight){
		GameObject cell = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/ImageTextButtonListCell"), new Vector3(0,0,0),Quaternion.identity);
		ImageTextButtonListCell script = cell.GetComponent<ImageTextButtonListCell>();
		script.clear();

		cell.transform.SetParent(this.transform);
		// The caller passes the running height and the cell is placed that far below this object's
		// origin, so callers must add up cell heights themselves.
		cell.transform.localPosition = new Vector3(0,-listHeight,0);
		// Scale is set after parenting so the cell's local scale is fixed whatever scale it picked
		// up from the new parent.
		cell.transform.localScale = new Vector3(1.0f, 1.0f, 0.0f);
		cellList.Add(cell);
		return script;
	}
	public GameObject addTextButtonListCell(float listHeight){
		GameObject cell = PrefabManager.Instance.GetGameObject((GameObject)Resources.Load("Prefabs/TextButtonListCell"), new Vector3(0,0,0),Quaternion.identity);
		TextButtonListCell script = cell.GetComponent<TextButtonListCell>();
		script.clear();
		
		cell.transform.SetParent(this.transform);
		cell.transform.localPosition = new Vector3(0,-listHeight,0);
		cell.transform.localScale = new Vector3(1.0f, 1.0f, 0.0f);
		cellList.Add(cell);
		// Unlike addImageTextButtonListCell, this returns the GameObject rather than the cell
		// component.
		return cell;
	}



}
