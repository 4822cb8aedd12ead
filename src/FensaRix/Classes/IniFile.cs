/*
 * Keeps five string settings under the CONFIG section of an INI file in the application's startup
 * folder, using the Win32 private-profile calls. The constructor fixes the file path and, if no
 * file exists there yet, writes a default for every key through the property setters. Each getter
 * reads its key and, when the result is empty, writes that key's default back to the file and
 * returns it. Setters write straight to the file with no caching, so every access goes to disk.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace FensaRix.Classes
{
    public class IniFile
    {
        /// <summary>
        /// Every read and write uses this path, so changing it after construction sends later
        /// accesses to another file.
        /// </summary>
        public string path;

        [DllImport("kernel32")]
        static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileString(string section, string key,string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string IniPath)
        {
            // IniPath is always appended to the startup folder with a backslash, so it is treated
            // as a relative name.
            path =  Application.StartupPath + "\\" + IniPath;

            if(!File.Exists(path))
            {
                File32 file = new File32 ( path );
                file.Close();
                // These setter calls run only when the file was absent, so an existing file keeps
                // its values.
                VehicleWidth = "sedan_width";
                VehicleHeight = "sedan_height";
                CameraOffset = "default_camera_offset";
                CameraHorizontal = "camera_horizontal_fov";
                CameraVertical = "camera_vertical_fov";

            }
        }

        private void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString (Section, Key, Value, this.path);
        }

        private string IniReadValue(string Section, string Key)
        {
            // Holds at most 255 characters, so a longer stored value comes back cut short.
            StringBuilder temp = new StringBuilder (255);
            // A missing key yields the empty default, which the getters treat as unset.
            GetPrivateProfileString (Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }

        public string VehicleWidth
        {
            get
            {
                string cValue = IniReadValue("CONFIG","vWidth");
                // A stored empty string can't be told apart from a missing key, so setting
                // VehicleWidth to "" makes the next get rewrite and return "sedan_width".
                if(cValue != "")
                    return cValue;
                else
                {
                    IniWriteValue("CONFIG","vWidth","sedan_width");
                    return "sedan_width";
                }
            }
            set
            {
                IniWriteValue("CONFIG","vWidth",value);
            }
        }

        public string VehicleHeight
        {
            get
            {
                string cValue = IniReadValue("CONFIG","vHeight");
                if(cValue != "")
                    return cValue;
                else
                {
                    IniWriteValue("CONFIG","vHeight","sedan_height");
                    return "sedan_height";
                }
            }
            set
            {
                IniWriteValue("CONFIG","vHeight",value);
            }
        }

        public string CameraOffset
        {
            get
            {
                string cValue = IniReadValue("CONFIG","cOffset");
                if(cValue != "")
                    return cValue;
                else
                {
                    IniWriteValue("CONFIG","cOffset","default_camera_offset");
                    return "default_camera_offset";
                }
            }
            set
            {
                IniWriteValue("CONFIG","cOffset",value);
            }
        }

        public string CameraHorizontal
        {
            get
            {
                string cValue = IniReadValue("CONFIG","cHorizontal");
                if(cValue != "")
                    return cValue;
                else
                {
                    IniWriteValue("CONFIG","cHorizontal","camera_horizontal_fov");
                    return "camera_horizontal_fov";
                }
            }
            set
            {
                IniWriteValue("CONFIG","cHorizontal",value);
            }
        }

        public string CameraVertical
        {
            get
            {
                string cValue = IniReadValue("CONFIG","cVertical");
                if(cValue != "")
                    return cValue;
                else
                {
                    IniWriteValue("CONFIG","cVertical","camera_vertical_fov");
                    return "camera_vertical_fov";
                }
            }
            set
            {
                IniWriteValue("CONFIG","cVertical",value);
            }
        }
    }
}
