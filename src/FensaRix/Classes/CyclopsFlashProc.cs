/*
 * Talks to a device through Commands.Send text commands and Commands.SendViaCAN file packets: it
 * reads and sets integer config values, applies calibration nudges, copies the device's calib,
 * config, param and ldatprms files into a local folder, and sends local copies of them back.
 * Fetches pass a file name to Send and take the response bytes as that file's contents. Sending
 * files back first sends a reboot and waits two seconds. Each file then goes as one broadcast
 * packet of length, NUL-ended name, contents and CRC-16. The save methods report to the user
 * through MsgBox dialogs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RP1210;
using System.IO;
using System.Windows.Forms;
using FensaRix.Controls;

namespace FensaRix.Classes
{
    public class CyclopsFlashProc : ICyclopsFlash
    {
        /// <summary>
        /// Each name is both what the device is asked for or told to store and the local file name,
        /// so a saved folder can be sent back as it is.
        /// </summary>
        private const string CalibFileName = "calib.bin";
        private const string LdatParamFileName = "ldatprms.txt";
        private const string ConfigFileName = "config.txt";
        private const string ParamFileName = "param.txt";

        /// <summary>
        /// Sends "get config &lt;name&gt;" and parses the reply as a decimal integer; an empty
        /// reply or any non-numeric text throws.
        /// </summary>
        public int GetConfigParameter(string parameter)
        {
            string cmdStr = "get config " + parameter;
            byte[] response = new byte[0];
            Commands.Send(1, cmdStr, ref response);
            string strResponse = ASCIIEncoding.ASCII.GetString(response);

            // Replies may carry NUL bytes, which TryParse would reject, so they are removed first;
            // for example "42\0\0" parses as 42.
            if (strResponse.Contains("\0"))
            {
                strResponse = strResponse.Replace("\0", "");
            }

            int value = 0;
            if (!Int32.TryParse(strResponse, out value))
            {
                throw new Exception("oops");
            }

            return value;
        }

        /// <summary>
        /// Packs the value big-endian, so 258 becomes 00 00 01 02.
        /// </summary>
        public byte[] GetConfigParameterAsByteArray32Bit(string parameter)
        {
            return Int32ToByteArray(GetConfigParameter(parameter));
        }
        
        /// <summary>
        /// The reply is read into response and then discarded.
        /// </summary>
        public void SetConfigParameter(string parameter, string newValue)
        {
            byte[] response = new byte[0];
            Commands.Send(1, "set config " + parameter + " " + newValue, ref response);
        }

        public string GetCalibDotBin()
        {
            // Path.GetTempPath ends in a separator, so plain concatenation puts the file directly
            // in the temp folder.
            string outFile = Path.GetTempPath() + CalibFileName;
            byte[] response = new byte[0];
            Commands.Send(4, CalibFileName, ref response);

            // Written whole, so nothing of a longer calib.bin fetched before stays behind.
            File32.WriteAllBytes(outFile, response);

            // Returns the temp folder without its trailing separator; callers add "\\" and the
            // file name themselves.
            string filepath = Path.GetTempPath().Remove(Path.GetTempPath().Length - 1);
            return filepath;
        }
        public byte[] GetCalibDotBinAsByteArray()
        {
            // GetCalibDotBin gives the folder it wrote calib.bin into.
            string calibFile = GetCalibDotBin();
            return File32.ReadAllBytes(calibFile + "\\" + CalibFileName);
        }

        /// <summary>
        /// Reboots the device and waits two seconds for it to come back. It then sends the file at
        /// the given path as calib.bin in one broadcast packet; the reply is not examined.
        /// </summary>
        public void SetCalibDotBin(string file)
        {
            byte[] response = new byte[0];
            Commands.Send(1, "reboot", ref response); 

            System.Threading.Thread.Sleep(2000);               //delay 2 seconds
           
            byte[] calibFile = File32.ReadAllBytes(file);
            
            byte[] CalibFileNameAsBytes = ASCIIEncoding.ASCII.GetBytes(CalibFileName + "\0");
            
            // Length counts only the NUL-ended name and the contents. "calib.bin\0" is 10 bytes,
            // so a 1000-byte file gives 1010, sent as 00 00 03 F2.
            int length = CalibFileNameAsBytes.Length + calibFile.Length;

            List<byte> data = new List<byte>();
            data.Add(6); //setFile needs to be in front of entire container
            byte[] lengthAsBytes = new byte[] { (byte) (length >> 24),
                                                   (byte) (length >> 16),
                                                   (byte) (length >> 8 ),
                                                   (byte) (length >> 0)  };
            data.AddRange(lengthAsBytes);
            data.AddRange(CalibFileNameAsBytes);
            data.AddRange(calibFile);

            // The CRC, seeded with zeros, covers the 6, the length, the name and the contents. It
            // is computed before the leading 1 is inserted, so that byte lies outside it, and it
            // is appended high byte first.
            Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
            ushort data_crc = crc.ComputeChecksum(data.ToArray());   // get data CRC
            data.AddRange(new byte[] { (byte) (data_crc >> 8), (byte) (data_crc >> 0) });
            data.Insert(0, 1);       //broadcast message

            //send data
            byte [] anotherResponse= new byte[0];
            Commands.SendViaCAN(0, data.ToArray(), ref anotherResponse);
        }

        private byte[] Int32ToByteArray(int i)
        {
            return new byte[] { (byte) (i >> 24),
                                (byte) (i >> 16),
                                (byte) (i >> 8), 
                                (byte) (i >> 0)  };
        }

        /// <summary>
        /// Each nudge is sent as a letter and a step of 10. Any other value leaves str empty, so
        /// the bare "calNudge" command is sent. The reply is returned as raw ASCII, with NULs kept.
        /// </summary>
        public string SetCalNudge(CalNudge cn)
        {
            string str = "";

            switch (cn)
            {
                case CalNudge.Earlier_Warnings:
                    str = " i 10";
                    break;
                case CalNudge.Later_Warnings:
                    str = " o 10";
                    break;
                case CalNudge.Later_Left:
                    str = " l 10";
                    break;
                case CalNudge.Later_Right:
                    str = " r 10";
                    break;
            }

            string cmd = "calNudge" + str;

            byte[] results = new byte[0];
            Commands.Send(1, cmd, ref results);

            return (ASCIIEncoding.ASCII.GetString(results));

        }
        
        /// <summary>
        /// outFile is a folder. ldatprms.txt is fetched and written first, then the other three
        /// files follow through SaveCurrentThreeToFile.
        /// </summary>
        public void SaveCurrentFourToFile(string outFile)
        {
            byte[] responseLdatparms = new byte[0];
            
            Commands.Send(4, LdatParamFileName, ref responseLdatparms);
            
            if (File32.WriteAllBytes(outFile + "\\" + LdatParamFileName, responseLdatparms))
                MsgBox.CustomMessage("Saved " + LdatParamFileName, 0);

            SaveCurrentThreeToFile(outFile);
        }
        public void SaveCurrentFourToSafeTrak(string InFile)
        {
            SaveFilesToSafeTrak(4, InFile);
        }
        /// <summary>
        /// All three files are fetched, with half-second pauses between requests, before any is
        /// written. A Saved message appears only for a file whose write reports success.
        /// </summary>
        public void SaveCurrentThreeToFile(string outfile)
        {
            byte[] responseCalib = new byte[0];
            byte[] responseConfig = new byte[0];
            byte[] responseParam = new byte[0];
            Commands.Send(4, CalibFileName, ref responseCalib);
            System.Threading.Thread.Sleep(500);
            Commands.Send(4, ConfigFileName, ref responseConfig);
            System.Threading.Thread.Sleep(500);
            Commands.Send(4, ParamFileName, ref responseParam);
            System.Threading.Thread.Sleep(500);
           
            if (File32.WriteAllBytes(outfile + "\\" + CalibFileName, responseCalib))
                MsgBox.CustomMessage("Saved " + CalibFileName, 0);
            if (File32.WriteAllBytes(outfile + "\\" + ConfigFileName, responseConfig))
                MsgBox.CustomMessage("Saved " + ConfigFileName, 0);
            if (File32.WriteAllBytes(outfile + "\\" + ParamFileName, responseParam))
                MsgBox.CustomMessage("Saved " + ParamFileName, 0);
        }
        public void SaveCurrentThreeToSafeTrak(string InFile)
        {
            SaveFilesToSafeTrak(3, InFile);
        }

        /// <summary>
        /// Expects nNoFiles of 3 or 4 and takes files in the order of the switch below. The device
        /// is rebooted once before the loop, not once per file.
        /// </summary>
        public void SaveFilesToSafeTrak(int nNoFiles, string InFile)
        {
            string FileName = "";
            string File = "";
            byte[] response = new byte[0];
            Commands.Send(1, "reboot", ref response);                              //reboot to safetrak
            System.Threading.Thread.Sleep(2000);                                    //delay 2 seconds

            string AskStr = "Would you like to write the {0} File";
            string Question = "";
            int result = 0;
            string strFileNameToUse = "";
            //note.. 3 files goes calibfile, configfile, and paramfile
            //4 files goes califile, configfile, paramfile, and ldatparmsfile.
            for (int i = 0; i < nNoFiles; i++)
            {
                switch (i)
                {
                    case 0:
                        strFileNameToUse = CalibFileName;
                        break;
                    case 1:
                        strFileNameToUse = ConfigFileName;
                        break;
                    case 2:
                        strFileNameToUse = ParamFileName;
                        break;
                    case 3:
                        strFileNameToUse = LdatParamFileName;
                        break;
                }

                //what is the file name
                FileInfo fi = new FileInfo(InFile + "\\" + strFileNameToUse);
                // Missing or empty files are skipped without a prompt.
                if (fi.Exists && fi.Length > 0)
                {
                    Question = string.Format(AskStr, strFileNameToUse);
                    result = MsgBox.CustomMessage(Question, 1);
                    // Dialog result 1 sends the file and 2 skips to the next one. Any other answer
                    // ends the whole run, leaving later files unsent.
                    if (result == 1)
                    {
                        File = InFile + "\\" + strFileNameToUse;
                        // The name carries a NUL terminator inside the packet; the success message
                        // below strips it again with Substring.
                        FileName = strFileNameToUse + "\0";
                    }
                    else if (result == 2)
                    {
                        continue;//move to next file option
                    }
                    else
                    {
                        return;
                    }

                    //get file
                    byte[] fileContents = File32.ReadAllBytes(File);

                    //get file name in ascii
                    byte[] FileNameAsBytes = ASCIIEncoding.ASCII.GetBytes(FileName);

                    //get message length
                    int length = FileNameAsBytes.Length + fileContents.Length;

                    //setup package 
                    List<byte> data = new List<byte>();
                    // Same framing as SetCalibDotBin: broadcast byte 1, then 6, big-endian length,
                    // name, contents and CRC.
                    data.Add(6); //setFile needs to be in front of entire container
                    byte[] lengthAsBytes = new byte[] { (byte) (length >> 24),
                                                           (byte) (length >> 16),
                                                           (byte) (length >> 8 ),
                                                           (byte) (length >> 0)  };
                    data.AddRange(lengthAsBytes);               //message length
                    data.AddRange(FileNameAsBytes);             //file name
                    data.AddRange(fileContents);                //file contents

                    Crc16Ccitt crc = new Crc16Ccitt(InitialCrcValue.Zeros);
                    ushort data_crc = crc.ComputeChecksum(data.ToArray());   // get data CRC
                    data.AddRange(new byte[] { (byte)(data_crc >> 8), (byte)(data_crc >> 0) }); //add crc
                    data.Insert(0, 1);  //make it a broadcast message

                    //send data
                    byte[] anotherResponse = new byte[0];
                    Commands.SendViaCAN(0, data.ToArray(), ref anotherResponse);

                    string strresult = ASCIIEncoding.ASCII.GetString(anotherResponse);
                    // A non-empty reply is shown in place of the success note.
                    if (strresult != "")
                    {
                        MsgBox.CustomMessage(ASCIIEncoding.ASCII.GetString(anotherResponse), 0);
                    }
                    else //display what the file name is
                    {
                        MsgBox.CustomMessage(FileName.Substring(0,FileName.Length - 1) + " sent to safetrak", 0);
                    }
                }
            }
        }
    }
}
