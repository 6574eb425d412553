using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Xunit;
using static GameTests;

// The settings file from the studio's web server (its stand-in, reached as a proxy).
public class SettingsTests
{
	static string Load( int proxyPort, bool mobile = false )
	{
		IWebProxy before = HttpClient.DefaultProxy;
		HttpClient.DefaultProxy = new WebProxy( "http://127.0.0.1:" + proxyPort );
		try
		{
			Host.Load( mobile );
			return Host.Run( "wait 1", "click btn_play" );
		}
		finally
		{
			HttpClient.DefaultProxy = before;
		}
	}

	static int FreePort()
	{
		TcpListener listener = new TcpListener( IPAddress.Loopback, 0 );
		listener.Start();
		int port = ( (IPEndPoint)listener.LocalEndpoint ).Port;
		listener.Stop();
		return port;
	}

	[Fact]
	public void TheServersSettingsTurnTheGooglePlayButtonOnForDesktop()
	{
		int port = FreePort();
		string script = Path.GetFullPath( Path.Combine( AppContext.BaseDirectory, "../../../../stubs/settings_server.py" ) );
		using( Process server = Process.Start( "python3", script + " " + port ) )
		{
			try
			{
				for( int i = 0; i < 50 && !Listening( port ); i++ ) Thread.Sleep( 100 );
				Assert.Contains( "linkGooglePlayVisible: True", Load( port ) );
				Assert.True( Gm.linkGooglePlayVisible );
				Assert.Equal( "http://studio.example/", Gm.linkMoreGamesWeb );
				Assert.True( Shown( "btn_googlePlay" ) );
				Load( port, true );
				Assert.True( Gm.linkGooglePlayVisible );
				Assert.False( Shown( "btn_googlePlay" ) );
			}
			finally
			{
				server.Kill();
			}
		}
	}

	[Fact]
	public void WithoutTheServerAnErrorIsLoggedAndTheDefaultsStay()
	{
		Assert.Contains( "Settings load Error", Load( FreePort() ) );
		Assert.False( Gm.linkGooglePlayVisible );
		Assert.False( Shown( "btn_googlePlay" ) );
		Assert.True( Shown( "menuServer" ) );
	}

	static bool Listening( int port )
	{
		try
		{
			using( new TcpClient( "127.0.0.1", port ) ) return true;
		}
		catch( SocketException )
		{
			return false;
		}
	}
}
