/*
 * Growable bit set spread over an array of ints: index / 32 picks the int and index % 32 picks the
 * bit. Both setting and reading resize the array when an index lies beyond it.
 */
using UnityEngine;

public class BigBadBitMask
{
	public int[] m_masks = new int[1];
	
	public void Clear()
	{
		for( int i = 0; i < m_masks.Length; ++i )
		{
			m_masks[i] = 0;
		}
	}
	
	public void SetAt( int index, bool value ) 
	{ 
		int maskId = GetMaskIdFromIndex( ref index );
		if( value )
			m_masks[ maskId ] |= (1 << (index & 31)); 
		else
			m_masks[ maskId ] &=~(1 << (index & 31));
	}
	
	public bool GetAt( int index )	
	{ 
		int maskId = GetMaskIdFromIndex( ref index );
		return (m_masks[ maskId ] & (1 << index)) != 0; 
	}
	

	private int GetMaskIdFromIndex( ref int index )
	{
		int maskId = index / 32;
		index = index % 32;
		
		if( maskId >= m_masks.Length )
		{
			System.Array.Resize( ref m_masks, maskId + 1 );
		}
		
		return maskId;
	}
}
