using Xunit;
using static BambookCore;

/// The stand-in keeps one reader for the whole process, so no two tests run at once.
[ assembly: CollectionBehavior( DisableTestParallelization = true ) ]

public class ConnectionTests
{
	/// Connects to the stand-in reader on this machine.
	public static uint Connect()
	{
		uint conn = 0;
		Assert.Equal( BambookResult.succeed, BambookConnect( "localhost", 1000, ref conn ) );
		return conn;
	}

	/// The text of a char array filled by native code.
	public static string Text( char[] chars )
	{
		return new string( chars ).TrimEnd( '\0' );
	}

	[ Fact ]
	public void ConnectTellsStateAndDisconnects()
	{
		uint conn = Connect();
		var state = BambookConnState.disconnected;
		Assert.Equal( BambookResult.succeed, BambookGetConnectStatus( conn, ref state ) );
		Assert.Equal( BambookConnState.connected, state );
		Assert.Equal( BambookResult.succeed, BambookDisconnect( conn ) );
		Assert.Equal( BambookResult.succeed, BambookGetConnectStatus( conn, ref state ) );
		Assert.Equal( BambookConnState.disconnected, state );
	}

	[ Fact ]
	public void DeviceInfoTellsSerialFirmwareAndVolumes()
	{
		var info = new DeviceInfo();
		Assert.Equal( BambookResult.succeed, BambookGetDeviceInfo( Connect(), ref info ) );
		Assert.NotEmpty( Text( info.sn ) );
		Assert.NotEmpty( Text( info.firmwareVersion ) );
		Assert.InRange( info.spareVolume, 1u, info.deviceVolume );
	}

	[ Fact ]
	public void BadAddressesAndHandlesAreRefused()
	{
		uint conn = 0, closed = Connect();
		var state = BambookConnState.connected;
		var info = new DeviceInfo();
		Assert.Equal( BambookResult.parameterError, BambookConnect( "", 0, ref conn ) );
		Assert.Equal( BambookResult.parameterError, BambookConnect( null, 0, ref conn ) );
		Assert.Equal( BambookResult.invalidHandle, BambookGetConnectStatus( 0, ref state ) );
		Assert.Equal( BambookResult.invalidHandle, BambookGetDeviceInfo( uint.MaxValue, ref info ) );
		BambookDisconnect( closed );
		Assert.Equal( BambookResult.disconnected, BambookGetDeviceInfo( closed, ref info ) );
		Assert.Equal( BambookResult.disconnected, BambookDisconnect( closed ) );
	}
}
