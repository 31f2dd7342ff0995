// Stand-in for NGUI's label: a text that the start shows on the console.
using UnityEngine;

public class UILabel : MonoBehaviour
{
	public	string	text = string.Empty;
}
