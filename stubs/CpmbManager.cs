// Stand-in for the ad service: an ad is printed and reported finished at once.
using System;

public static class CpmbManager
{
	public static void showAd( string adId, Action onFinished, bool interlevel )
	{
		Console.WriteLine( "Ad: " + adId + ( interlevel ? " (interlevel)" : " (preloader)" ) );
		onFinished();
	}

	public static void removeAd()
	{
		Console.WriteLine( "Ad removed" );
	}
}
