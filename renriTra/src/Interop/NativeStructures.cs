/*
 * Declares managed counterparts of Win32 enumerations and structures for the credential prompt,
 * layered and animated windows, DIB sections and bitmap files, so they can be passed to native
 * calls through P/Invoke. Field order, types and layout attributes set the memory layout the
 * native side reads, so fields must not be reordered or resized. Flag enumerations are combined
 * with bitwise OR.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;


namespace renriTra.Interop
{
	/// <summary>
	/// Bits for packing credentials, combined with bitwise OR.
	/// </summary>
	[Flags]
	public enum AuthenticationForWindowsCredentialsFlags : int
	{
		CRED_PACK_PROTECTED_CREDENTIALS = 1,
		CRED_PACK_WOW_BUFFER = 2,
		CRED_PACK_GENERIC_CREDENTIALS = 4
	}

	/// <summary>
	/// Win32 error codes as returned by the credential UI functions. NO_ERROR means success and
	/// ERROR_CANCELLED that the user dismissed the prompt.
	/// </summary>
	public enum CredUIReturnCodes
	{
		NO_ERROR = 0,
		ERROR_CANCELLED = 1223,
		ERROR_NO_SUCH_LOGON_SESSION = 1312,
		ERROR_NOT_FOUND = 1168,
		ERROR_INVALID_ACCOUNT_NAME = 1315,
		ERROR_INSUFFICIENT_BUFFER = 122,
		ERROR_INVALID_PARAMETER = 87,
		ERROR_INVALID_FLAGS = 1004
	}

	/// <summary>
	/// Option bits for the credential prompt, ORed together into one int. The values are fixed by
	/// the native API, so none may change.
	/// </summary>
	[Flags]
	public enum CREDUI_FLAGS : int
	{
		/// <summary>
		/// A username is incorrectly formatted and fails validation, if <see cref="VALIDATE_USERNAME"/> was specified.
		/// If this occurs, a dialog is displayed that prompts the user to supply a username, regardless of flags that would limit the user's input. 
		/// </summary>
		/// <remarks>
		/// This flag can be used during subsequent attempts to prompt for a username and password,
		/// if the username and password that were returned from the previous attempt were incorrect.
		/// </remarks>
		INCORRECT_PASSWORD = 0x00001,

		/// <summary>
		/// If <see cref="SHOW_SAVE_CHECK_BOX"/> is specified, do not check the Save Password box by default.
		/// </summary>
		DO_NOT_PERSIST = 0x00002,

		/// <summary>
		/// If <see cref="SHOW_SAVE_CHECK_BOX"/> is specified, display it checked and alow the user to uncheck it.
		/// </summary>
		/// <remarks>
		/// If this flag isn't present the user will be able to see the save check box but will not be allowed to modify it's value.
		/// </remarks>
		REQUEST_ADMINISTRATOR = 0x00004,

		EXCLUDE_CERTIFICATES = 0x00008,

		/// <summary>
		/// "unknown1.  Along with <see cref="CREDUI_FLAGS.EXCLUDE_CERTIFICATES"/>.
		/// Description: Use if you strictly only want what you send in. Not supported on Vista or later."
		/// http://groups.google.com/group/microsoft.public.win32.programmer.ui/browse_thread/thread/ccb9ce87535639cc/a85b87c3bfd10254?lnk=gst&q=CredUIPromptForCredentials#a85b87c3bfd10254
		/// </summary>
		REQUIRE_CERTIFICATE = 0x00010,

		/// <summary>
		/// Show the save check box (labelled "Save this password in your password list").
		/// Only for Win2k, WinXP, Server 2003, but NOT for Vista.
		/// </summary>
		/// <remarks>
		/// Values determined experimentally.
		/// Description: "Only show Save check box, and do not allow changes. Only for Win2k, XP/2003. NOT for Vista."
		/// http://groups.google.com/group/microsoft.public.win32.programmer.ui/browse_thread/thread/ccb9ce87535639cc/a85b87c3bfd10254?lnk=gst&q=CredUIPromptForCredentials#a85b87c3bfd10254
		/// </remarks>
		SHOW_SAVE_CHECK_BOX = 0x00040,

		/// <summary>
		/// always display the dialog
		/// </summary>
		ALWAYS_SHOW_UI = 0x00080,

		REQUIRE_SMARTCARD = 0x00100,

		/// <summary>
		/// Only the password edit box should be enabled.  The user name edit box should be disabled.
		/// This can be used when a dialog is shown in order to change an expired password that was returned from CredGetCredentials Function with the CRED_FLAGS_REQUIRE_CONFIRMATION flag set.
		/// </summary>
		PASSWORD_ONLY_OK = 0x00200,

		/// <summary>
		/// no effect Windows XP, http://msdn.microsoft.com/en-us/library/bb773205(VS.85).aspx
		/// Windows Vista and later:  The name specified for the initial user name is parsed according to familiar user interface
		/// conventions and the resulting account name is syntax checked (For example for a "MACHINE\USER" account the computer
		/// name and user name are validated).  If the user name is NULL or if validation fails, a default name is used [Windows uses the credentials the user logged on with?]
		/// </summary>
		VALIDATE_USERNAME = 0x00400,

		// Windows XP Only - no effect on Vista or later.
		COMPLETE_USERNAME = 0x00800,

		// If this flag is not present, the Save check box will be checked if saving credentials is possible, but the user will be allowed to clear it.
		PERSIST = 0x01000,

		/// <summary>
		/// The name of the target is the name of a server.
		/// </summary>
		SERVER_CREDENTIAL = 0x04000,

		/// <summary>
		/// "not used"
		/// Under Windows 7 64 bit ANSI use still spawned a Unicode and ANSI dialog.
		/// </summary>
		EXPECT_CONFIRMATION = 0x20000,

		/// <summary>
		/// Remove the Location control from the dialog box.
		/// This can be used when the pszTargetName parameter is NULL.
		/// </summary>
		GENERIC_CREDENTIALS = 0x40000,

		/// <summary>
		/// Prefill fields (like PromptForWindowsCredentials with pszTargetName) based on the credential supplied for pszTargetName.
		/// </summary>
		USERNAME_TARGET_CREDENTIALS = 0x80000,

		/// <summary>
		/// If alternate credentials were supplied they should be used anyway.
		/// Meaning when prompting again for different credentials fields for username are empty?
		/// </summary>
		KEEP_USERNAME = 0x100000
	}

	/// <summary>
	/// The Unicode CharSet marshals the two strings as UTF-16, matching the wide-character
	/// credential functions.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode)]
	public struct CREDUI_INFO
	{
		/// <summary>
		/// Must be set to Marshal.SizeOf of this structure before the call; the native side uses it
		/// to recognize the layout.
		/// </summary>
		public Int32 cbSize;
		
		/// <summary>window handle of parent</summary>
		public IntPtr hwndParent;

		public String pszMessageText;
		public String pszCaptionText;
		/// <summary>
		/// Bitmap handle for the dialog banner; IntPtr.Zero leaves the default banner.
		/// </summary>
		public IntPtr hbmBanner;
	}

    /// <summary>
    /// AC_SRC_OVER goes into BLENDFUNCTION.BlendOp, and AC_SRC_ALPHA goes into its AlphaFormat when
    /// the source bitmap has per-pixel alpha.
    /// </summary>
    public enum EAlphaFlags : byte
    {
        AC_SRC_OVER = 0x00,
        AC_SRC_ALPHA = 0x01,
    } // end of enum EAlphaFlags

    #region class: SetLayeredWindowAttributes

    /// <summary>
    /// Flags for window show and hide animation. AW_HIDE hides the window, and without it the
    /// window is shown; a direction, AW_CENTER, AW_SLIDE or AW_BLEND picks the effect.
    /// </summary>
    [Flags]
    public enum EAnimateFlags : int
    {
        AW_HOR_POSITIVE = 0x00000001,
        AW_HOR_NEGATIVE = 0x00000002,
        AW_VER_POSITIVE = 0x00000004,
        AW_VER_NEGATIVE = 0x00000008,
        AW_CENTER = 0x00000010,
        AW_HIDE = 0x00010000,
        AW_ACTIVATE = 0x00020000,
        AW_SLIDE = 0x00040000,
        AW_BLEND = 0x00080000,
    } // end of enum EAnimateFlags

    #endregion

    #region CreateDIBSection

    /// <summary>
    /// Explicit offsets fix the 40-byte header layout, and biSize holds that size. A positive
    /// biHeight means a bottom-up bitmap and a negative one top-down.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct BITMAPINFOHEADER
    {
        [FieldOffset(0)]
        public uint biSize;
        [FieldOffset(4)]
        public int biWidth;
        [FieldOffset(8)]
        public int biHeight;
        [FieldOffset(12)]
        public ushort biPlanes;
        [FieldOffset(14)]
        public ushort biBitCount;
        [FieldOffset(16)]
        public uint biCompression;
        [FieldOffset(20)]
        public uint biSizeImage;
        [FieldOffset(24)]
        public int biXPelsPerMeter;
        [FieldOffset(28)]
        public int biYPelsPerMeter;
        [FieldOffset(32)]
        public uint biClrUsed;
        [FieldOffset(36)]
        public uint biClrImportant;
    }

    // Second version of bitmap info structure - which we don't want...
    public struct BITMAPINFO 
    { 
        /// <summary>
        /// Same header fields as BITMAPINFOHEADER in sequential layout, followed by one int as a
        /// single color-table entry, 44 bytes in all.
        /// </summary>
        public int biSize;
        public int biWidth;
        public int biHeight;
        public short biPlanes;
        public short biBitCount; 
        public int biCompression; 
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;
        public int colors; 
    }

    /// <summary>
    /// The file header has no alignment gaps: bfSize starts at offset 2, right after the two-byte
    /// bfType. Explicit offsets allow this where sequential layout would insert padding.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct BITMAPFILEHEADER
    {
        [FieldOffset(0)]
        public ushort bfType;
        [FieldOffset(2)]
        public uint bfSize;
        [FieldOffset(6)]
        public ushort bfReserved1;
        [FieldOffset(8)]
        public ushort bfReserved2;
        /// <summary>
        /// Byte offset from the start of the file to the pixel data.
        /// </summary>
        [FieldOffset(10)]
        public uint bfOffBits;
    }

    #endregion

    #region UpdateLayeredWindow
    /// <summary>
    /// Pack = 1 keeps the four bytes contiguous, so the struct matches the native four-byte
    /// BLENDFUNCTION.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BLENDFUNCTION
    {
        public byte BlendOp;
        /// <summary>
        /// Must stay zero for the native call.
        /// </summary>
        public byte BlendFlags;
        /// <summary>
        /// Constant alpha applied to the whole source, from 0 transparent to 255 opaque. With
        /// per-pixel alpha it is applied on top of each pixel's own alpha.
        /// </summary>
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
    #endregion
}
