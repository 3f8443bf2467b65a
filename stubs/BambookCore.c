/// Stand-in for the native BambookCore.dll and the reader it drives: one reader, in memory.
#define _GNU_SOURCE
#include <ftw.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/// BambookResult; BambookConnState, its disconnected named closed here; BambookTransState.
enum
{
	succeed = 0, fail = 1001, notImplemented, disconnected, parameterError, timeout, invalidHandle,
	invalidFile, invalidDir, busy = 1010, endOfFile, ioError, fileNotInPack
};
enum { connected, closed };
enum { transfering, done, error };

typedef struct
{
	unsigned cbSize;
	char sn[ 20 ], firmwareVersion[ 20 ];
	unsigned deviceVolume, spareVolume;
} DeviceInfo;

typedef struct
{
	unsigned cbSize;
	char bookGuid[ 20 ], bookName[ 40 ];
} PrivBookInfo;

typedef void ( *TransCallback )( int status, unsigned progress, void *userData );

/// Handle h's state at states[ h - 1 ]; the books, and the next to list.
static char *states;
static unsigned count, lastId;
static struct
{
	char id[ 20 ], name[ 40 ], *data;
	long size;
} *books;
static int bookCount, listed;

int BambookConnect( const char *lpszIP, unsigned timeOut, unsigned *pConn )
{
	if ( !lpszIP || !*lpszIP )
		return parameterError;
	states = realloc( states, ++count );
	states[ ( *pConn = count ) - 1 ] = connected;
	return succeed;
}

int BambookGetConnectStatus( unsigned hConn, int *status )
{
	if ( hConn - 1 >= count )
		return invalidHandle;
	*status = states[ hConn - 1 ];
	return succeed;
}

static int check( unsigned hConn )
{
	int status;
	return BambookGetConnectStatus( hConn, &status ) ?: status == closed ? disconnected : succeed;
}

int BambookDisconnect( unsigned hConn )
{
	int result = check( hConn );
	if ( !result )
		states[ hConn - 1 ] = closed;
	return result;
}

int BambookGetDeviceInfo( unsigned hConn, DeviceInfo *pInfo )
{
	int result = check( hConn );
	if ( !result )
	{
		strcpy( pInfo->sn, "STANDIN-1" );
		strcpy( pInfo->firmwareVersion, "1.0" );
		pInfo->deviceVolume = pInfo->spareVolume = 1 << 30;
		for ( int i = 0; i < bookCount; i++ )
			pInfo->spareVolume -= books[ i ].size;
	}
	return result;
}

static int save( const char *name, const char *data, long len )
{
	FILE *f = fopen( name, "wb" );
	return !f || ( fwrite( data, 1, len, f ) != len ) | fclose( f ) ? ioError : succeed;
}

/// An SNB file: MAGIC, then for each file its path, '\0', its size in 4 bytes and its bytes. Loads
/// one into *buf, to be freed, and walks it; *data and *len give the entry at path, or all of it.
#define MAGIC "SNBSTANDIN"
static int readSnb( const char *snbName, const char *path, char **buf, char **data, long *len )
{
	struct stat st;
	FILE *f = fopen( snbName, "rb" );
	long size = f && !fstat( fileno( f ), &st ) ? st.st_size : 0, pos = strlen( MAGIC );
	unsigned n;
	int result = path ? fileNotInPack : succeed;
	*data = *buf = malloc( *len = size );
	if ( !f || ( fread( *buf, 1, size, f ) != size ) | fclose( f ) || size < pos || memcmp( *buf, MAGIC, pos ) )
		return invalidFile;
	while ( pos < size )
	{
		char *name = *buf + pos, *end = memchr( name, 0, size - pos );
		if ( !end || *buf + size - end < 5 )
			return invalidFile;
		memcpy( &n, end + 1, 4 );
		if ( n > *buf + size - end - 5 )
			return invalidFile;
		pos = end + 5 - *buf + n;
		if ( path && !strcmp( name, path ) )
		{
			*data = end + 5;
			*len = n;
			result = succeed;
		}
	}
	return result;
}

/// The SNB file being packed and its folder's length; packFile adds a file to it.
static FILE *out;
static size_t rootLen;
static int packFile( const char *path, const struct stat *st, int type, struct FTW *ftw )
{
	FILE *in = type == FTW_F ? fopen( path, "rb" ) : NULL;
	unsigned n = st->st_size;
	int c;
	if ( in )
	{
		fwrite( path + rootLen + 1, 1, strlen( path + rootLen ), out );
		fwrite( &n, 4, 1, out );
		while ( ( c = getc( in ) ) != EOF )
			putc( c, out );
		fclose( in );
	}
	return type == FTW_F && !in;
}

int BambookPackSnbFromDir( const char *snbName, const char *rootDir )
{
	struct stat st;
	if ( stat( rootDir, &st ) || !S_ISDIR( st.st_mode ) )
		return invalidDir;
	if ( !( out = fopen( snbName, "wb" ) ) )
		return ioError;
	for ( rootLen = strlen( rootDir ); rootLen > 1 && rootDir[ rootLen - 1 ] == '/'; rootLen-- );
	fputs( MAGIC, out );
	return nftw( rootDir, packFile, 16, 0 ) | fclose( out ) ? ioError : succeed;
}

int BambookUnpackFileFromSnb( const char *snbName, const char *relativePath, const char *outputName )
{
	char *buf, *data;
	long len;
	int result = readSnb( snbName, relativePath, &buf, &data, &len );
	if ( !result && outputName )
		result = save( outputName, data, len );
	free( buf );
	return result;
}

int BambookVerifySnbFile( const char *snbName )
{
	return BambookUnpackFileFromSnb( snbName, NULL, NULL );
}

int BambookGetNextPrivBookInfo( unsigned hConn, PrivBookInfo *pInfo )
{
	int result = check( hConn ) ?: listed < bookCount ? succeed : endOfFile;
	if ( !result )
	{
		strncpy( pInfo->bookGuid, books[ listed ].id, 20 );
		strncpy( pInfo->bookName, books[ listed++ ].name, 40 );
	}
	return result;
}

int BambookGetFirstPrivBookInfo( unsigned hConn, PrivBookInfo *pInfo )
{
	listed = 0;
	return BambookGetNextPrivBookInfo( hConn, pInfo );
}

/// Checks the handle; *at is the index of the book with that id.
static int find( unsigned hConn, const char *id, int *at )
{
	for ( *at = 0; *at < bookCount && strcmp( books[ *at ].id, id ); ++*at );
	return check( hConn ) ?: *at < bookCount ? succeed : parameterError;
}

static int report( TransCallback callback, int result, void *userData )
{
	if ( callback )
	{
		callback( transfering, 0, userData );
		callback( result ? error : done, result ? 0 : 100, userData );
	}
	return result;
}

/// Receives an SNB file into the book at index at, a new one at bookCount.
static int store( const char *snbFile, int at, TransCallback callback, void *userData )
{
	const char *base = basename( snbFile ), *dot = strrchr( base, '.' );
	char *buf, *data;
	long len;
	int result = readSnb( snbFile, NULL, &buf, &data, &len );
	if ( result )
		free( buf );
	else
	{
		if ( at == bookCount )
		{
			books = realloc( books, ++bookCount * sizeof *books );
			sprintf( books[ at ].id, "%u", ++lastId );
		}
		else
			free( books[ at ].data );
		books[ at ].data = buf;
		books[ at ].size = len;
		snprintf( books[ at ].name, 40, "%.*s", dot ? ( int )( dot - base ) : 40, base );
	}
	return report( callback, result, userData );
}

int BambookAddPrivBook( unsigned hConn, const char *pszSnbFile, TransCallback pCallbackFunc, void *userData )
{
	return check( hConn ) ?: store( pszSnbFile, bookCount, pCallbackFunc, userData );
}

int BambookReplacePrivBook( unsigned hConn, const char *pszSnbFile, const char *lpszBookID, TransCallback pCallbackFunc, void *userData )
{
	int at;
	return find( hConn, lpszBookID, &at ) ?: store( pszSnbFile, at, pCallbackFunc, userData );
}

int BambookDeletePrivBook( unsigned hConn, const char *lpszBookID )
{
	int at, result = find( hConn, lpszBookID, &at );
	if ( !result )
	{
		free( books[ at ].data );
		memmove( books + at, books + at + 1, ( --bookCount - at ) * sizeof *books );
	}
	return result;
}

int BambookFetchPrivBook( unsigned hConn, const char *lpszBookID, const char *lpszFilePath, TransCallback pCallbackFunc, void *userData )
{
	int at;
	return find( hConn, lpszBookID, &at ) ?: report( pCallbackFunc, save( lpszFilePath, books[ at ].data, books[ at ].size ), userData );
}

/// Keys 0 to 24 go to the reader's screen: here, stderr.
int BambookKeyPress( unsigned hConn, unsigned key )
{
	int result = check( hConn ) ?: key > 24 ? parameterError : succeed;
	if ( !result )
		fprintf( stderr, "key %u\n", key );
	return result;
}

const char *BambookGetErrorString( unsigned nCode )
{
	static const char *texts[] = { "failed", "not implemented", "disconnected", "parameter error", "timeout",
		"invalid handle", "invalid file", "invalid folder", "unknown code", "busy", "end of file", "io error", "file not in pack" };
	return !nCode ? "succeeded" : nCode - fail < 13 ? texts[ nCode - fail ] : "unknown code";
}
