/*
 * Static helpers: an MD5 hex digest, date parsing with a fixed Danish culture, flattening a
 * transform tree, collecting materials by shader name or property, and a view-cone test.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Globalization;

public class Utility
{
	/// <summary>
	/// Date format of the "da-DK" culture with user overrides off. ParseTime uses it to read date
	/// strings.
	/// </summary>
	public static DateTimeFormatInfo dateTimeFormatInfo = new CultureInfo("da-DK", false).DateTimeFormat;
	
	public static string Md5Sum(string strToEncrypt)
	{
        UTF8Encoding ue = new UTF8Encoding();
        byte[] bytes = ue.GetBytes(strToEncrypt);
     
        // hash bytes
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
        byte[] hashBytes = md5.ComputeHash(bytes);
     
        // Convert the hashed bytes to a string (base 16)
        string hashString = "";
     
        for (int i = 0; i < hashBytes.Length; i++)
        {
            // Each byte becomes lowercase base-16, padded to two characters, so 0x0a gives "0a".
            // The 16 MD5 bytes yield 32 characters.
            hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
        }
     
        return hashString.PadLeft(32, '0');
	}

	
	
	public static DateTime ParseTime(string datetime)
	{
		DateTime parsedTime;
		// Strings without a zone are taken as UTC. On failure the error is only logged and
		// parsedTime holds DateTime.MinValue from TryParse.
		if (!DateTime.TryParse(datetime, dateTimeFormatInfo, DateTimeStyles.AssumeUniversal, out parsedTime))
			Debug.Log("Error converting time:" + datetime);

		return parsedTime;
	}
	
	/// <summary>
	/// Depth-first pre-order list that excludes in_node itself. For A with children B (holding C)
	/// and D, the result is [B, C, D].
	/// </summary>
	public static List<Transform> GetAllTransformsRecursive(Transform in_node)
	{
		List<Transform> xform_list = new List<Transform>();
		foreach (Transform child in in_node)
		{
			xform_list.Add(child);
			if(child.GetChildCount() > 0)
			{
				xform_list.AddRange((GetAllTransformsRecursive(child)));
			}
		}
		return xform_list;
	}
	
	/// <summary>
	/// Linear exact-match search over the array.
	/// </summary>
	protected static bool StrArrayContains(string[] strlist, string str)
	{
		foreach(string s in strlist)
		{
			if(str == s) return true;
		}
		return false;
	}
				
	public static List<Material> GetAllMaterialsWithShader(Transform[] in_rootnodes, string[] in_shader_names)
	{
		List<Material> material_list = new List<Material>();
		if( in_rootnodes != null && in_rootnodes.Length > 0 )
		{
			List<Transform> xform_list = new List<Transform>();
			foreach(Transform rn in in_rootnodes)
			{
				xform_list.AddRange (GetAllTransformsRecursive(rn));
			}
			
			foreach(Transform xform in xform_list)
			{
				// Also searches xform's descendants, which are themselves in xform_list. The same
				// MeshFilter is therefore found from several nodes, and the Contains check below
				// removes duplicates. The root nodes' own MeshFilters are reached only through
				// this call.
				Component[] comparr = xform.GetComponentsInChildren(typeof(MeshFilter));
				
				// child node contains mesh filter: check for materials
				if( comparr.Length > 0 )
				{
					foreach(Component component in comparr)
					{
						MeshFilter mesh_filter = component as MeshFilter;

						// has mesh-renderer attached
						if( mesh_filter != null && mesh_filter.renderer != null && mesh_filter.renderer.sharedMaterials.Length > 0 )
						{
							foreach(Material material in mesh_filter.renderer.sharedMaterials)
							{
								string shader_name = material.shader.name;
								if( StrArrayContains(in_shader_names, shader_name) )
								{
									// Keeps each material once. List.Contains is a linear scan, so
									// cost grows with the number of materials kept.
									if( !material_list.Contains(material) )
									{
										material_list.Add(material);
									}
								}
							}
						}
					}
				}
			}
		}		
		return material_list;
	}
	
	public static List<Material> GetAllMaterialsWithProperty(Transform[] in_rootnodes, string in_property_name)
	{
		List<Material> material_list = new List<Material>();
		if( in_rootnodes != null && in_rootnodes.Length > 0 )
		{
			List<Transform> xform_list = new List<Transform>();
			foreach(Transform rn in in_rootnodes)
			{
				xform_list.AddRange (GetAllTransformsRecursive(rn));
			}
			
			foreach(Transform xform in xform_list)
			{
				Component[] comparr = xform.GetComponentsInChildren(typeof(MeshFilter));
				
				// child node contains mesh filter: check for materials
				if( comparr.Length > 0 )
				{
					foreach(Component component in comparr)
					{
						MeshFilter mesh_filter = component as MeshFilter;

						// has mesh-renderer attached
						if( mesh_filter != null && mesh_filter.renderer != null && mesh_filter.renderer.sharedMaterials.Length > 0 )
						{
							foreach(Material material in mesh_filter.renderer.sharedMaterials)
							{
								// Same walk as GetAllMaterialsWithShader, but a material qualifies
								// by having the named shader property.
								if(material.HasProperty(in_property_name) )
								{
									if( !material_list.Contains(material) )
									{
										material_list.Add(material);
									}
								}
							}
						}
					}
				}
			}
		}		
		return material_list;
	}
		
	public static bool InConeOfVision(Transform observer, Transform target, float withinAngle)
	{
		// float.MaxValue lets any finite distance pass, so only the angle decides.
		return InConeOfVision(observer, target, withinAngle, float.MaxValue);
	}
	
	public static bool InConeOfVision(Transform observer, Transform target, float withinAngle, float withinDistance)
	{
		Vector3 delta = target.position - observer.position;
		// Vector3.Angle gives 0 to 180 degrees, so withinAngle is a half-angle. With 45, the cone
		// is 90 degrees wide. Both comparisons are strict, so a target exactly on the limit fails.
		float angle = Vector3.Angle(delta, observer.forward);
	    return angle < withinAngle && delta.magnitude < withinDistance;
	}
}
