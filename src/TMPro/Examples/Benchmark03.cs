/*
 * Spawns NumberOfNPC text objects at the origin in Start. Each one shows a yellow "@" at font size
 * 96.
 */
using UnityEngine;

namespace TMPro.Examples
{
	public class Benchmark03 : MonoBehaviour
	{
		
		public int SpawnType = 0;
		public int NumberOfNPC = 12;
		public Font TheFont;
		
		void Awake()
		{
		}
		
		// Use this for initialization
		void Start () 
		{
			int objectCount = NumberOfNPC;

			for (int i = 0; i < objectCount; i++)
			{
				
				// SpawnType 0 builds TextMeshPro components. Any other value uses legacy TextMesh,
				// which needs TheFont assigned.
				if (SpawnType == 0)
				{					
					GameObject go = new GameObject();
					go.transform.position = new Vector3( 0, 0, 0);
							
					TextMeshPro text = go.AddComponent<TextMeshPro>();
		
					text.alignment = TextAlignmentOptions.Center;
					text.fontSize = 96;
					text.text = "@";
					text.color = new Color32(255 , 255, 0 , 255);
				}
				else
				{
					GameObject go = new GameObject();
					go.transform.position = new Vector3( 0, 0, 0);
					
					TextMesh text = go.AddComponent<TextMesh>();

					// TextMesh draws with its renderer's material, so the font's material is
					// assigned along with the font itself.
					text.GetComponent<Renderer>().sharedMaterial = TheFont.material;
					text.font = TheFont;
					text.anchor = TextAnchor.MiddleCenter;
					text.fontSize = 96;
					text.color = new Color32(255 , 255, 0 , 255);
					text.text = "@";
				}
			}
		}
	}
}
