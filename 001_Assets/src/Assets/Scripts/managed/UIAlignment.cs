namespace Priralin
{
	// Where a control sits in its parent (or a line of text in its rect): a row (top, centre, bottom) and a column
	// (left, centre, right), or none.
	public class UIAlignment
	{
		public static readonly UIAlignment none = new UIAlignment();
		public static readonly UIAlignment topLeft = new UIAlignment();
		public static readonly UIAlignment top = new UIAlignment();
		public static readonly UIAlignment topRight = new UIAlignment();
		public static readonly UIAlignment centerLeft = new UIAlignment();
		public static readonly UIAlignment center = new UIAlignment();
		public static readonly UIAlignment centerRight = new UIAlignment();
		public static readonly UIAlignment bottomLeft = new UIAlignment();
		public static readonly UIAlignment bottom = new UIAlignment();
		public static readonly UIAlignment bottomRight = new UIAlignment();

		private UIAlignment() {}

		// Reads "top left", "centre right", "bottom", "left", "center"...: "top"/"bottom" pick the row, "left"/"right" the
		// column, the middle otherwise. Null, "" or no known word is none.
		public static UIAlignment FromString( string s )
		{
			if( s == null ) { return none; }

			s = s.ToLower();
			bool isTop = s.Contains( "top" );
			bool isBottom = s.Contains( "bottom" );
			bool isLeft = s.Contains( "left" );
			bool isRight = s.Contains( "right" );
			bool isCentre = s.Contains( "center" ) || s.Contains( "centre" );

			if( isTop )
			{
				return isLeft ? topLeft : ( isRight ? topRight : top );
			}
			if( isBottom )
			{
				return isLeft ? bottomLeft : ( isRight ? bottomRight : bottom );
			}
			if( isLeft ) { return centerLeft; }
			if( isRight ) { return centerRight; }
			return isCentre ? center : none;
		}
	}
}
