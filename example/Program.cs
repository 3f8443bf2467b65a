using System;
using static BambookCore;

/// Packs folder args[ 1 ], adds it as a book to the reader at args[ 0 ], lists the books.
string snb = args[ 1 ].TrimEnd( '/' ) + ".snb";
uint conn = 0;
var info = new DeviceInfo();
var book = new PrivBookInfo();
BambookPackSnbFromDir( snb, args[ 1 ] );
BambookConnect( args[ 0 ], 0, ref conn );
BambookGetDeviceInfo( conn, ref info );
Console.WriteLine( $"{Text( info.sn )} {Text( info.firmwareVersion )} {info.spareVolume}/{info.deviceVolume}" );
BambookAddPrivBook( conn, snb, ( state, progress, userData ) => Console.WriteLine( $"{state} {progress}%" ), 0 );
for ( var result = BambookGetFirstPrivBookInfo( conn, ref book ); result == 0; result = BambookGetNextPrivBookInfo( conn, ref book ) )
	Console.WriteLine( Text( book.bookGuid ) + " " + Text( book.bookName ) );
BambookDisconnect( conn );

static string Text( char[] chars ) => new string( chars ).Trim( '\0' );
