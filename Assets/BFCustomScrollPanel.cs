/*
 * Scrolls the panel vertically by the whole pointer travel since the anchor point. OnMouseEnter,
 * OnMouseDown and FixStartPos set the pointer and scroll anchors that OnMouseMove measures from.
 */
using UnityEngine;
using System;

/// <summary>
/// ScrollPanel modified to scroll smoother
/// </summary>
[Serializable]
[ExecuteInEditMode]
public class BFCustomScrollPanel : dfScrollPanel
{

	protected Vector2 m_touchStartPosition = Vector2.zero;
	protected Vector2 m_scrollStartPosition = Vector2.zero;
	
	protected internal override void OnMouseEnter( dfMouseEventArgs args )
	{
		base.OnMouseEnter( args );
		m_touchStartPosition = args.Position;
		m_scrollStartPosition = ScrollPosition;
	}
	
	protected internal override void OnMouseDown( dfMouseEventArgs args )
	{
		base.OnMouseDown( args );
		m_touchStartPosition = args.Position;
		m_scrollStartPosition = ScrollPosition;
	}
	
	protected internal override void OnMouseMove( dfMouseEventArgs args )
	{

		// Touch moves always count, and mouse moves only while the button is down. Travel of 5
		// units or less from the anchor leaves the panel still.
		if (args is dfTouchEventArgs || this.isMouseDown ) {
			Vector2 distance = args.Position - m_touchStartPosition;
			if( !args.Used && distance.magnitude > 5 )
			{
			
				var delta = args.Position - m_touchStartPosition;

				var manager = GetManager();
				var screenSize = manager.GetScreenSize();
	
				var camera = Camera.main;
				if( camera == null )
				{
					Debug.LogWarning( "No MainCamera could be found. This could cause issues with scrolling." );
					camera = manager.RenderCamera;
				}
	
				// Only the vertical part is used, turned from camera pixels into UI units. For
				// example, a 10 pixel drag with screen height 1536 and pixelHeight 768 scrolls 20
				// units.
				delta.x = 0;
				delta.y = screenSize.y * ( delta.y / camera.pixelHeight );
	
				var startPos = ScrollPosition;
				ScrollPosition = m_scrollStartPosition + delta;
	
				// Momentum holds only this frame's step, not the total since the anchor.
				scrollMomentum = ScrollPosition - startPos;
				args.Use();
			}
		}

		
		base.OnMouseMove( args );

	}
	
	public void FixStartPos () {
		m_touchStartPosition = Input.mousePosition;
		m_scrollStartPosition = ScrollPosition;
	}
	
}
