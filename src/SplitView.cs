/*
 * Draws one side of a split screen with a slanted divide. _camera renders into a RenderTexture
 * covering 0.5 + _splitGradient of the screen width. A quad sized to the orthographic
 * _displayCamera's view maps that texture onto a left or right trapezoid, chosen by _isLeft. Start
 * must create the texture before GenerateMesh, which assigns it to the material.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
 
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SplitView : MonoBehaviour 
{
	[SerializeField]
	private Camera _displayCamera;
	
	[SerializeField]
	private Camera _camera;
	
	private RenderTexture _renderTexture;
	
    [SerializeField]
    private float _splitGradient = 0.1f;
 
    [SerializeField]
    private float _borderSize = 1.0f;
    
    [SerializeField]
    private bool _isLeft = true;
 
 	void Start()
	{
		// Example: 1024 px wide with gradient 0.1 gives (int)614.4 = 614 px, with a 24-bit depth
		// buffer.
		_renderTexture = new RenderTexture((int)(Screen.width * (_splitGradient + 0.5f)), Screen.height, 24);
		
		_camera.targetTexture = _renderTexture;
		
		// Makes the camera's aspect follow the texture instead of the screen.
		_camera.ResetAspect();
		
		GenerateMesh();
	}
	
    void GenerateMesh() 
	{
        var vertices = new List<Vector3>();
        var uvs = new List<Vector2>();
        var triangles = new List<int>();
		
		Material mat = new Material(Shader.Find("Unlit/Texture"));
		mat.mainTexture = _renderTexture;
		
		Mesh mesh = new Mesh();
		
		float height = _displayCamera.orthographicSize * 2.0f;
		float width = _displayCamera.aspect * height;
		
		if(_isLeft) {
			vertices.Add(new Vector3(-width / 2.0f, height / 2.0f, 0.0f));
			uvs.Add(new Vector2(0.0f, 1.0f));
			
			// The inner edge runs from +gradient × width at the top to −gradient × width at the
			// bottom, both moved left by _borderSize. Width 20 with gradient 0.1 gives x = 2 and x
			// = −2 before the border.
			vertices.Add(new Vector3(_splitGradient * width - _borderSize, height / 2.0f, 0.0f));
			uvs.Add(new Vector2(1.0f, 1.0f));
			
			vertices.Add(new Vector3(-_splitGradient * width - _borderSize, -height / 2.0f, 0.0f));
			// The bottom edge spans 0.5 − g of the width against the texture's 0.5 + g, so u =
			// (0.5 − g)/(0.5 + g); g = 0.1 gives about 0.667. The right side mirrors this,
			// starting its top edge at u = 2g/(0.5 + g), about 0.333.
			uvs.Add(new Vector2(1.0f - (_splitGradient * 2.0f) / (_splitGradient + 0.5f), 0.0f));
			
			vertices.Add(new Vector3(-width / 2.0f, -height / 2.0f, 0.0f));
			uvs.Add(new Vector2(0.0f, 0.0f));
		} else {
			vertices.Add(new Vector3(_splitGradient * width + _borderSize, height / 2.0f, 0.0f));
			uvs.Add(new Vector2((2.0f * _splitGradient) / (_splitGradient + 0.5f), 1.0f));
			
			vertices.Add(new Vector3(width / 2.0f, height / 2.0f, 0.0f));
			uvs.Add(new Vector2(1.0f, 1.0f));
			
			vertices.Add(new Vector3(width / 2.0f, -height / 2.0f, 0.0f));
			uvs.Add(new Vector2(1.0f, 0.0f));
			
			vertices.Add(new Vector3(-_splitGradient * width + _borderSize, -height / 2.0f, 0.0f));
			uvs.Add(new Vector2(0.0f, 0.0f));
		}
		
		// Vertices run top-left, top-right, bottom-right, bottom-left on both sides, so the same
		// two triangles cover either quad.
		triangles.Add(0);
		triangles.Add(1);
		triangles.Add(2);
		triangles.Add(0);
		triangles.Add(2);
		triangles.Add(3);
		
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		mesh.triangles = triangles.ToArray();
		
		GetComponent<MeshFilter>().mesh = mesh;
		GetComponent<MeshRenderer>().material = mat;
    }
}
