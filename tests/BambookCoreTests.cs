/*
 * Tests the BambookCore functions against a reader reached at "localhost". xUnit builds a fresh
 * instance for each test, so the constructor connects, packs a temporary folder into a sibling
 * .snb file and adds it as a book before every test body runs. Tests read the book's id or name
 * only after calling Last, which fills book.
 */
using System.IO;
using System.Runtime.InteropServices;
using Xunit;
using static BambookCore;

public class BambookCoreTests
{
	uint conn;
	/// <summary>
	/// The .snb file sits beside dir, not inside it. reports collects one "state progress
	/// userData;" entry per progress callback.
	/// </summary>
	string dir = Directory.CreateTempSubdirectory().FullName, reports = "";
	PrivBookInfo book;

	/// Connects, packs dir holding sub/page into dir.snb, and adds it as a book.
	public BambookCoreTests()
	{
		BambookConnect( "localhost", 0, ref conn );
		Directory.CreateDirectory( dir + "/sub" );
		File.WriteAllText( dir + "/sub/page", "page" );
		BambookPackSnbFromDir( dir + ".snb", dir );
		BambookAddPrivBook( conn, dir + ".snb", ( state, progress, userData ) => reports += $"{state} {progress} {userData};", 7 );
	}

	/// Lists the books into book, which ends at the newest, and answers its id.
	string Last()
	{
		// The loop body is empty: it walks the list and stops at the first nonzero result.
		for ( var result = BambookGetFirstPrivBookInfo( conn, ref book ); result == 0; result = BambookGetNextPrivBookInfo( conn, ref book ) );
		// bookGuid is a fixed char array padded with NULs, so trimming them yields the id.
		return new string( book.bookGuid ).Trim( '\0' );
	}

	[ Fact ]
	public void ConnectTellsStateUntilDisconnect()
	{
		var state = BambookConnState.disconnected;
		BambookGetConnectStatus( conn, ref state );
		Assert.Equal( BambookConnState.connected, state );
		BambookDisconnect( conn );
		BambookGetConnectStatus( conn, ref state );
		Assert.Equal( BambookConnState.disconnected, state );
		Assert.Equal( BambookResult.disconnected, BambookDisconnect( conn ) );
		Assert.Equal( BambookResult.invalidHandle, BambookDisconnect( 0 ) );
	}

	[ Fact ]
	public void DeviceInfoTellsTheSpaceThatBooksLeave()
	{
		var info = new DeviceInfo();
		BambookGetDeviceInfo( conn, ref info );
		// Deleting the added book should free its packed size, e.g. 1000 spare plus a 300-byte
		// file gives 1300 expected.
		long spare = info.spareVolume + new FileInfo( dir + ".snb" ).Length;
		string id = Last();
		BambookDeletePrivBook( conn, id );
		BambookGetDeviceInfo( conn, ref info );
		Assert.Equal( spare, info.spareVolume );
		Assert.NotEqual( id, Last() );
		// The product is nonzero only when both first entries are nonzero.
		Assert.NotEqual( 0, info.sn[ 0 ] * info.firmwareVersion[ 0 ] );
	}

	[ Fact ]
	public void AddedBookIsListedByName()
	{
		Last();
		Assert.Equal( Path.GetFileName( dir ), System.Text.Encoding.UTF8.GetString( book.bookName ).Trim( '\0' ) );
		// The 7 is the userData passed in the constructor, echoed in each report.
		Assert.Equal( "transfering 0 7;done 100 7;", reports );
	}

	[ Fact ]
	public void ReplacedBookKeepsItsId()
	{
		string id = Last();
		// Copying under the name "é" makes the replacement carry that name.
		File.Copy( dir + ".snb", dir + "/é" );
		BambookReplacePrivBook( conn, dir + "/é", id, null, 0 );
		Assert.Equal( id, Last() );
		// "é" takes two UTF-8 bytes, so the first three bytes are it plus a NUL.
		Assert.Equal( "é\0"u8, book.bookName[ ..3 ] );
	}

	[ Fact ]
	public void FetchedBookHoldsTheFileAdded()
	{
		BambookFetchPrivBook( conn, Last(), dir + "/book", null, 0 );
		Assert.Equal( File.ReadAllBytes( dir + ".snb" ), File.ReadAllBytes( dir + "/book" ) );
	}

	[ Fact ]
	public void PackedFolderVerifiesAndUnpacks()
	{
		Assert.Equal( BambookResult.succeed, BambookVerifySnbFile( dir + ".snb" ) );
		BambookUnpackFileFromSnb( dir + ".snb", "sub/page", dir + "/out" );
		Assert.Equal( "page", File.ReadAllText( dir + "/out" ) );
		// Dropping the last byte makes a truncated copy that must fail verification.
		File.WriteAllBytes( dir + "/out", File.ReadAllBytes( dir + ".snb" )[ ..^1 ] );
		Assert.Equal( BambookResult.invalidFile, BambookVerifySnbFile( dir + "/out" ) );
	}

	[ Fact ]
	public void KeyPastInteractGivesTheParameterErrorText()
	{
		Assert.Equal( BambookResult.succeed, BambookKeyPress( conn, BambookKey.BBKeyInteract ) );
		// One past the last key is out of range; the cast is needed because BambookGetErrorString
		// takes a uint.
		var result = ( uint )BambookKeyPress( conn, BambookKey.BBKeyInteract + 1 );
		Assert.Equal( "parameter error", Marshal.PtrToStringAnsi( BambookGetErrorString( result ) ) );
		Assert.Equal( "unknown code", Marshal.PtrToStringAnsi( BambookGetErrorString( 1009 ) ) );
	}
}
