using UnityEngine;
using System.Collections.Generic;

public class CollisionShape2D : MonoBehaviour
{
	//VARIABLES
    public List<Vector2> m_points = null; //not used anymore, entering them as planeshaped mesh vertices will work.
	/// <summary>
	/// These meshes only hold data; the empty Start and Update do nothing.
	/// </summary>
	public Mesh m_visualMesh = null;
	public Mesh m_collisionMesh = null;
	
    private void Start()
    {

    }

    private void Update()
    {

    }
}
