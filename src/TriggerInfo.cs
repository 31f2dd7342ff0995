using UnityEngine;

// The board cell that a collider stands for.
public class TriggerInfo : MonoBehaviour
{
	public	int		x = 0;
	public	int		y = 0;
};
