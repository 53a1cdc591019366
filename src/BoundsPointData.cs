/*
 * Caches per-vertex data for a polygon outline so a position can be slid back along the edge
 * toward the previous vertex until its offset corner lands on the line through this vertex's
 * outgoing edge. The constructor stores the outgoing edge, PreCalc must then run with the previous
 * vertex, and CalcBufferOffset reuses the terms PreCalc cached.
 */
using UnityEngine;

public class BoundsPointData {
	public Vector2 m_pos;
	public Vector2 m_normal;
	public Vector2 m_direction;
	public Vector2 m_directionToPrev;
	
	public float m_intersectionDenominator;
	public float m_intersectionNumeratorPart;
	
	public bool m_offsetSameAsPrev;
	
	public BoundsPointData(Vector2 pos, Vector2 prevPos, Vector2 nextPos){
		m_pos = pos;
		m_direction = nextPos - pos;//Direction from current point location to next.
		m_normal = ExtentionMethods.GetTangentR(m_direction.normalized);
	}
	public void PreCalc(BoundsPointData boundsPointPrev){
		m_directionToPrev = boundsPointPrev == null ? (boundsPointPrev.m_pos - m_pos).normalized : -boundsPointPrev.m_direction;
		
		float combinedUnfixedDirY = m_directionToPrev.x * m_direction.y - m_directionToPrev.y * m_direction.x;
		// Reciprocal of the cross product of the two edge directions; parallel edges give zero
		// here, so CalcBufferOffset applies no shift.
		m_intersectionDenominator = combinedUnfixedDirY != 0 ? 1.0f / combinedUnfixedDirY : 0;
		
		m_intersectionNumeratorPart = (m_direction.y * m_pos.x) - (m_pos.y * m_direction.x);
		
		// Same-quadrant test for the two edges, zero components included: (1,0) and (3,0) match,
		// (1,0) and (1,1) do not.
		m_offsetSameAsPrev = 
			m_direction.x > 0 == boundsPointPrev.m_direction.x > 0 && 
				m_direction.y > 0 == boundsPointPrev.m_direction.y > 0 &&
				(m_direction.x == 0) == (boundsPointPrev.m_direction.x == 0) && 
				(m_direction.y == 0) == (boundsPointPrev.m_direction.y == 0);
	}
	
	public void CalcBufferOffset(ref Vector2 propPosition, Vector2 cornerOffset){
			float intersectionNumerator = (propPosition.y + cornerOffset.y) * m_direction.x + m_intersectionNumeratorPart - m_direction.y * (propPosition.x + cornerOffset.x);
			float intersection = intersectionNumerator * m_intersectionDenominator;
			propPosition += m_directionToPrev * intersection;
	}
}
