/*
 * Declares the managed bindings to the native BambookCore library: static entry points, plus the
 * enums, structs and callback delegate they pass across the boundary. A caller first obtains a
 * connection handle from BambookConnect and passes it to every device call until
 * BambookDisconnect. The snb packing and verifying calls take only file paths and need no
 * connection. Every call reports through a BambookResult code rather than an exception.
 */
using System;
using System.Runtime.InteropServices;

public class BambookCore
{
	[ DllImport( "BambookCore.dll" ) ]
		private static extern BambookResult BambookGetSDKVersion( ref int version );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookConnect( string lpszIP, uint timeOut, ref uint pConn );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookDisconnect( uint hConn );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookGetConnectStatus( uint hConn, ref BambookConnState status );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookGetDeviceInfo( uint hConn, ref DeviceInfo pInfo );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookGetFirstPrivBookInfo( uint hConn, ref PrivBookInfo pInfo );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookGetNextPrivBookInfo( uint hConn, ref PrivBookInfo pInfo );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookAddPrivBook( uint hConn, string pszSnbFile, TransCallback pCallbackFunc, IntPtr userData );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookReplacePrivBook( uint hConn, string pszSnbFile, string lpszBookID, TransCallback pCallbackFunc, IntPtr userData );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookDeletePrivBook( uint hConn, string lpszBookID );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookFetchPrivBook( uint hConn, string lpszBookID, string lpszFilePath, TransCallback pCallbackFunc, IntPtr userData );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookKeyPress( uint hConn, BambookKey key );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookPackSnbFromDir( string snbName, string rootDir );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookUnpackFileFromSnb( string snbName, string relativePath, string outputName );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern BambookResult BambookVerifySnbFile( string snbName );

	[ DllImport( "BambookCore.dll" ) ]
		public static extern IntPtr BambookGetErrorString( uint nCode );

	/// <summary>
	/// The constructor is private and every entry point is static, so the class is never
	/// instantiated.
	/// </summary>
	private BambookCore()
	{
	}

	~BambookCore()
	{
	}

	/// <summary>
	/// Values are the native codes unchanged. Anything other than succeed is a failure, and 1009
	/// has no member.
	/// </summary>
	public enum BambookResult
	{
		succeed = 0,
		fail = 1001,    ///< 失败
		notImplemented = 1002,   ///< 功能尚未实现
		disconnected = 1003,   ///< 连接不存在，或已经断开
		parameterError = 1004,   ///< 参数错误
		timeout = 1005,  ///< 超时
		invalidHandle = 1006,   ///< 无效的连接句柄
		invalidFile = 1007,  ///< 无效的文件
		invalidDir = 1008,   ///< 无效的文件夹
		busy = 1010,  ///< 忙碌中，操作未成功
		endOfFile = 1011, ///< 文件尾
		ioError = 1012,   ///< 对文件进行读写操，作失败    
		fileNotInPack = 1013     ///< 文件包内找不到指定的文件
	}

	/// <summary>
	/// Members take implicit values from 0 in declaration order, so their order must not change.
	/// </summary>
	public enum BambookConnState
	{
		connected,    ///< 已连接
		disconnected,  ///< 未连接
		connecting,   ///< 连接中
		waitingForAuthorating,  ///< 等待认证存在未处理的认证
	}

	/// <summary>
	/// Values run consecutively from 0. For example, BBKeyOK is 18 and BBKeyInteract is 24, so
	/// inserting a member shifts every key after it.
	/// </summary>
	public enum BambookKey
	{////< 按键的枚举定义
		BBKeyNum0 = 0,  ///< 数字0
		BBKeyNum1,   ///< 数字1
		BBKeyNum2,   ///< 数字2
		BBKeyNum3,   ///< 数字3
		BBKeyNum4,   ///< 数字4
		BBKeyNum5,   ///< 数字5
		BBKeyNum6,   ///< 数字6
		BBKeyNum7,   ///< 数字7
		BBKeyNum8,   ///< 数字8
		BBKeyNum9,   ///< 数字9
		BBKeyStar,   ///< *号
		BBKeyCross,   ///< #号
		BBKeyUp,     ///< 方向上
		BBKeyDown,   ///< 方向下
		BBKeyLeft,   ///< 方向左
		BBKeyRight,  ///< 方向右
		BBKeyPageUp,  ///< 向前翻页
		BBKeyPageDown,   ///< 向后翻页
		BBKeyOK,   ///< 确认
		BBKeyESC,  ///< 返回
		BBKeyBookshelf,  ///< 书架
		BBKeyStore,   ///< 书城
		BBKeyTTS,   ///< TTS
		BBKeyMenu,   ///< 菜单
		BBKeyInteract  ///< 互动点评
	}

	public struct DeviceInfo
	{
		public UInt32 cbSize;   ///< 结构体包含的数据大小

		[ MarshalAs( UnmanagedType.ByValArray, SizeConst = 20 ) ]
		public char[] sn;   ///< 设备的SN

		[ MarshalAs( UnmanagedType.ByValArray, SizeConst = 20 )]
		public char[] firmwareVersion;  ///< 设备的固件版本

		public UInt32 deviceVolume; ///< 设备容量，字节数

		public UInt32 spareVolume;  ///< 设备空闲空间，字节数
	}
	/// <summary>
	/// Marked Cdecl so that native code calls the delegate with that calling convention. The
	/// progress value is passed through as a uint.
	/// </summary>
	[ UnmanagedFunctionPointer( CallingConvention.Cdecl ) ]
		public delegate void TransCallback( BambookTransState status, uint progress, IntPtr userData );

	/** @brief 书籍数据交换的状态 */
	public enum BambookTransState
	{
		transfering,
		done,
		error
	}

	/// <summary>
	/// The text fields are fixed-length buffers: decode the byte arrays with a UTF-8 decoder,
	/// stopping at the first zero byte.
	/// </summary>
	public struct PrivBookInfo
	{
		public UInt32 cbSize;						///< 存储书籍信息的结构体包含的数据大小

		[ MarshalAs( UnmanagedType.ByValArray, SizeConst = 20 ) ]
		public char[] bookGuid;					///< 书籍的唯一标识。字符串编码为 ASCII ，字符串结束语为 '\0'

		[ MarshalAs( UnmanagedType.ByValArray, SizeConst = 40 ) ]
		public byte[] bookName;					///< 书籍名称。字符串编码为 UTF-8 ，字符串结束符为 '\0'

		[ MarshalAs( UnmanagedType.ByValArray, SizeConst = 80 ) ]
		public byte[] bookAuthor;				///< 作者姓名。字符串编码为 UTF-8 ，字符串结束符为 '\0'

		[ MarshalAs( UnmanagedType.ByValArray, SizeConst = 256 ) ]
		public byte[] bookAbstract;				///< 简介。字符串编码为 UTF-8 ，字符串结束符为 '\0'
	}
}
