using UnityEngine;

/// <summary>
/// 砖块：被小球击中时销毁，并给出它的分值（由小球累加）。
/// </summary>
public class dzkBrick_script : MonoBehaviour {

	// 击碎此砖块得分
	public int score = 10;
}
