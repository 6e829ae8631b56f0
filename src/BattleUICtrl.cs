/*
 * Empty MonoBehaviour: the constructor and Start do nothing, and it holds no fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class BattleUICtrl : MonoBehaviour {
	public BattleUICtrl () {}
	void Start () {}
}
