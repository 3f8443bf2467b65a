#:project ../src/Bambook.csproj
using static BambookCore;

/// Packs folder args[ 1 ] and adds it as a book to the reader at args[ 0 ].
string snb = args[ 1 ].TrimEnd( '/' ) + ".snb";
uint conn = 0;
BambookPackSnbFromDir( snb, args[ 1 ] );
BambookConnect( args[ 0 ], 0, ref conn );
BambookAddPrivBook( conn, snb, ( state, progress, userData ) => Console.WriteLine( $"{state} {progress}%" ), 0 );
BambookDisconnect( conn );
