using UnityEngine;

// Text tags: NGUI colour-coded strings ("[rrggbb]text[-]") and the game's number formats.
// The colours are the game's own (as in NetplayButtons): "blue" is the highlight colour, realBlue is blue.
public static class TT
{
	const string startTag = "[";
	const string endStartTag = "]";
	const string closeTag = "[-]";

	static string tag( string inColour, string inString )
	{
		return startTag + inColour + endStartTag + inString + closeTag;
	}

	public static string blue( string inString )
	{
		return tag( "DFC960", inString );
	}

	public static string blue( int inValue )
	{
		return blue( inValue.ToString() );
	}

	public static string realBlue( string inString )
	{
		return tag( "3C8CFF", inString );
	}

	public static string white( string inString )
	{
		return tag( "FFFFFF", inString );
	}

	public static string grey( string inString )
	{
		return tag( "666666", inString );
	}

	public static string green( string inString )
	{
		return tag( "40EE40", inString );
	}

	public static string red( string inString )
	{
		return tag( "F83636", inString );
	}

	public static string yellow( string inString )
	{
		return tag( "FFE040", inString );
	}

	// faded white (NGUI's [rrggbbaa] form), for the oldest line of the Instructor's messages
	public static string alpha( string inString )
	{
		return tag( "FFFFFF80", inString );
	}

	// seconds as m:ss
	public static string formatTime( float inSeconds )
	{
		int total = inSeconds > 0 ? Mathf.FloorToInt( inSeconds ) : 0;
		return ( total / 60 ) + ":" + ( total % 60 ).ToString( "00" );
	}

	// a distance in km, two decimals
	public static string newFormatDistance( float inKm )
	{
		return inKm.ToString( "0.00", System.Globalization.CultureInfo.InvariantCulture );
	}

	// a price with thousands separators: 12500 -> 12,500
	public static string price( int inValue )
	{
		return inValue.ToString( "#,0", System.Globalization.CultureInfo.InvariantCulture );
	}
}
