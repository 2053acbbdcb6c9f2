using UnityEngine;

/// <summary>
/// The new scale that an OnResize message carries.
/// </summary>
public class ResizeData : Object
{
	public Vector3 scale;

	public ResizeData(Vector3 _scale)
	{
		scale = _scale;
	}
}
