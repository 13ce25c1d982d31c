/*
 * A component limited to one per GameObject, exposing one static list of DrawingContents shared by
 * every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TeldaVel.DrawingAndColoring.Logic
{
	[DisallowMultipleComponent]
	public class Area : MonoBehaviour
	{
		#region field
		public static List<DrawingContents> shapesDrawingContents = new List<DrawingContents>();
		#endregion
	}
}
