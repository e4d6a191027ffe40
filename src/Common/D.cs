/*
 * Loads the native library foundation-native-common.dll, calls its exported function "bb" with a
 * salt path and a size, and returns that many bytes from the returned pointer, Base64-encoded.
 * Only the BB delegate is used to call into the library, and the library's folder comes from the
 * LIBRARY_PATH property.
 */
using LandeRen.Foundation.Common.Web.Jwt.ComponentAuth;
using System;
using System.IO;
using System.Windows;
using System.Runtime.InteropServices;

namespace LandeRen.Foundation.Common
{
    // obfuscate salt methods using strings here
    public class D
    {
        /// <summary>
        /// Supplies LIBRARY_PATH, the folder that d loads the native DLL from.
        /// </summary>
        IPropertyLoader propertyLoader;

        /// <summary>
        /// Win32 imports used to load the DLL and look up its exports at run time.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int SetStdHandle(int device, IntPtr handle);

        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Delegate signatures use cdecl with ANSI strings, so a managed string is marshalled as a
        /// single-byte string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate IntPtr B(String v, int a);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate IntPtr C(String v, int a);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate IntPtr BB(String v, int a);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate IntPtr AC(String v, int a);

        public D(IPropertyLoader propertyLoader)
        {
            this.propertyLoader = propertyLoader;
        }

        /// <summary>
        /// size sets both the byte count asked of the native function and the length of the result;
        /// for example, size 16 gives 16 bytes, which encode to a 24-character Base64 string.
        /// </summary>
        public string d(int size, string saltPath)
        {
            string libPath = Path.Combine(propertyLoader.getProperty(CONST.PropertyName.LIBRARY_PATH, "."), "foundation-native-common.dll");
            // LoadLibrary returns IntPtr.Zero on failure, for example when the file is missing or
            // its bitness does not match the process, which is why the message points to the
            // working directory and to a 32-bit build.
            IntPtr h = LoadLibrary(libPath);
            if (h == IntPtr.Zero)
            {
                throw new System.Exception("Unable to load dll (wd: " + Directory.GetCurrentDirectory() + ". Check it is 32bit: " + libPath);
            }
            var bbPtr = GetProcAddress(h, "bb");
            var bb = (BB)Marshal.GetDelegateForFunctionPointer(bbPtr, typeof(BB));
            // The native function must return a pointer to at least size readable bytes, because
            // Marshal.Copy reads exactly that many bytes from it.
            IntPtr decPtr = bb(saltPath, size);
            Byte[] byteArray = new byte[size];
            Marshal.Copy(decPtr, byteArray, 0, size);
            return System.Convert.ToBase64String(byteArray);
        }
    }
}
