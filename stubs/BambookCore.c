/// Stand-in for the native BambookCore.dll and the reader behind it: one reader, kept in this
/// process's memory, at whatever address the caller names. Built by gcc as BambookCore.dll.so.
#include <stdlib.h>
#include <string.h>

typedef enum
{
	succeed = 0, fail = 1001, notImplemented, disconnected, parameterError, timeout, invalidHandle,
	invalidFile, invalidDir, busy = 1010, endOfFile, ioError, fileNotInPack
} BambookResult;

/// BambookConnState; its disconnected is named closed here, as BambookResult holds that name.
enum { connected, closed };

typedef struct
{
	unsigned int cbSize;
	char sn[ 20 ];
	char firmwareVersion[ 20 ];
	unsigned int deviceVolume;
	unsigned int spareVolume;
} DeviceInfo;

/// The reader's capacity in bytes.
#define VOLUME 1073741824u

/// The state of each handle handed out, handle h at states[ h - 1 ].
static char *states;
static unsigned count;

BambookResult BambookConnect( const char *lpszIP, unsigned timeOut, unsigned *pConn )
{
	if ( !lpszIP || !*lpszIP )
		return parameterError;
	states = realloc( states, ++count );
	states[ count - 1 ] = connected;
	*pConn = count;
	return succeed;
}

BambookResult BambookGetConnectStatus( unsigned hConn, int *status )
{
	if ( !hConn || hConn > count )
		return invalidHandle;
	*status = states[ hConn - 1 ];
	return succeed;
}

/// Answers succeed for a connected handle, else why it is not usable.
static BambookResult check( unsigned hConn )
{
	int status;
	BambookResult result = BambookGetConnectStatus( hConn, &status );
	return result ? result : status == connected ? succeed : disconnected;
}

BambookResult BambookDisconnect( unsigned hConn )
{
	BambookResult result = check( hConn );
	if ( !result )
		states[ hConn - 1 ] = closed;
	return result;
}

BambookResult BambookGetDeviceInfo( unsigned hConn, DeviceInfo *pInfo )
{
	BambookResult result = check( hConn );
	if ( result )
		return result;
	strncpy( pInfo->sn, "STANDIN-0001", sizeof pInfo->sn );
	strncpy( pInfo->firmwareVersion, "1.0.0", sizeof pInfo->firmwareVersion );
	pInfo->deviceVolume = pInfo->spareVolume = VOLUME;
	return succeed;
}
