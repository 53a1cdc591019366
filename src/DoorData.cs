/*
 * Door position, facing and owning room, with lookup tables mapping each facing to its opposite
 * and to a unit vector.
 */
using UnityEngine;
using System;

[System.Serializable]
public class DoorData
{
	/// <summary>
	/// Both tables follow the enum order Left, Right, Up, Down; Count has no entry and would index
	/// out of range.
	/// </summary>
	private static readonly DoorData.eDirection[] s_opposite = { DoorData.eDirection.Right, DoorData.eDirection.Left, DoorData.eDirection.Down, DoorData.eDirection.Up };
	/// <summary>
	/// Left gives (-1,0), Right (1,0), Up (0,1), Down (0,-1).
	/// </summary>
	private static readonly Vector2[] s_directionVector = { -Vector2.right, Vector2.right, Vector2.up, -Vector2.up };

	public enum eDirection
	{
		Left,
		Right,
		Up,
		Down,
		Count,
	};

	public Vector2 m_position;
	public DoorData.eDirection m_direction;
	public Room m_room;
	public Door m_doorObject;

	public static Vector2 GetDirectionVector(DoorData.eDirection dir)
	{
		return s_directionVector[(int)dir];
	}

	public Vector2 GetDirectionVector()
	{
		return s_directionVector[(int)m_direction];
	}

	public static DoorData.eDirection GetOppositeDirection(DoorData.eDirection dir)
	{
		return s_opposite[(int)dir];
	}

	public DoorData.eDirection GetOppositeDirection()
	{
		return s_opposite[(int)m_direction];
	}
}
