using UnityEngine;

// 脚本和UI的交互协议
public class UIMonoBehaviour : MonoBehaviour
{
	
}
