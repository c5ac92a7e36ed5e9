using System;
using System.IO;
using System.Windows.Forms;

namespace Service_TEC_1089
{
    public partial class Form1
    {
        // The loaded lookup table (records, the end record included) and how far its download is (-1: none running).
        // The device: LT frames carry the records; 52100 is its table status, 52002/52003 instance n start and cancel table n.
        sLUT_Data_Record[] LUT_Table = new sLUT_Data_Record[0];
        int LUT_Sent = -1;
        static readonly string[] LUT_States = { "No table", "Table loaded", "Table 1 running", "Table 2 running" };

        void LUT_OpenCSVFile()
        {
            if (openFileDialog_LUT.ShowDialog() == DialogResult.OK)
            {
                LUT_Load(openFileDialog_LUT.FileName);
            }
        }

        /// <summary>Reads "instruction;value" lines (a value without '.' is an integer) into a table ended by 254 and sealed with its CRC.</summary>
        unsafe void LUT_Load(string path)
        {
            string[] lines;
            try
            {
                lines = File.ReadAllLines(path);
            }
            catch (Exception ex)
            {
                LUT_ErrorMsg(ex.Message);
                return;
            }
            var table = new sLUT_Data_Record[8193];
            int count = 0;
            for (int n = 0; n < lines.Length; n++)
            {
                string[] field = lines[n].Split(';', ',');
                byte instruction;
                int integer;
                float number;
                if (lines[n].Trim() == "")
                {
                    continue;
                }
                if (count == 8192 || field.Length != 2 || !byte.TryParse(field[0], out instruction) || instruction >= 254
                    || !(field[1].Contains(".") ? float.TryParse(field[1], out number) : int.TryParse(field[1], out integer)))
                {
                    LUT_ErrorMsg("Line " + (n + 1) + " is not 'instruction;value': " + lines[n]);
                    return;
                }
                table[count].Instruction = instruction;
                table[count++].Value = field[1].Contains(".") ? (int)FloatBits(float.Parse(field[1])) : int.Parse(field[1]);
            }
            table[count].Instruction = 254;
            fixed (sLUT_Data_Record* records = table)
            {
                LUT_AddCRC_ToTable(records);
            }
            Array.Resize(ref table, count + 1);
            LUT_Table = table;
            label_LUT_File.Text = count + " records loaded";
        }

        /// <summary>Sends up to 50 records of a requested download per pass, with progress.</summary>
        unsafe void LUT_DownloadManager()
        {
            if (Module1.LutDownloadRequest)
            {
                Module1.LutDownloadRequest = false;
                if (LUT_Table.Length == 0)
                {
                    LUT_ErrorMsg("Please load a table first.");
                    return;
                }
                LUT_Sent = 0;
            }
            for (int n = 0; n < 50 && LUT_Sent >= 0 && LUT_Sent < LUT_Table.Length; n++, LUT_Sent++)
            {
                byte* request = stackalloc byte[22];
                request[0] = (byte)'L';
                request[1] = (byte)'T';
                AddUcHex(request + 2, (byte)(LUT_Sent >> 8));
                AddUcHex(request + 4, (byte)LUT_Sent);
                AddUlHex(request + 6, LUT_Table[LUT_Sent].Instruction);
                AddUlHex(request + 14, (uint)LUT_Table[LUT_Sent].Value);
                if (ME_Set((byte)Module1.DeviceAddress, 22, request) != 0)
                {
                    LUT_Sent = -1;
                    LUT_ErrorMsg(ComErrorCode != 0 ? "The device refused the table (error " + ComErrorCode + ")." : "Communication error during the download.");
                    return;
                }
            }
            if (LUT_Sent >= 0)
            {
                progressBar_LUT.Value = 100 * LUT_Sent / LUT_Table.Length;
                LUT_Sent = LUT_Sent == LUT_Table.Length ? -1 : LUT_Sent;
            }
        }

        void LUT_StatusCH1()
        {
            uint status;
            if (PAR_Read(52100, 1, out status))
            {
                label_LUT_Status.Text = status < LUT_States.Length ? LUT_States[status] : status.ToString();
            }
        }

        void LUT_EventsCH1()
        {
            bool[] requests = { Module1.Lut1StartRequest, Module1.Lut2StartRequest, Module1.Lut1CancelRequest, Module1.Lut2CancelRequest };
            Module1.Lut1StartRequest = Module1.Lut2StartRequest = Module1.Lut1CancelRequest = Module1.Lut2CancelRequest = false;
            for (int i = 0; i < 4; i++)
            {
                if (requests[i])
                {
                    LUT_WriteInt(i < 2 ? 52002 : 52003, i % 2 + 1, 1);
                }
            }
        }
    }
}
