/*
 * Runs the Control tab: builds a request from the typed parameter id and instance, sends it over
 * the control channel and shows the result in the tab's labels. Reads, writes and limit queries
 * all go through Control_Request, then parse hex fields of the answer in ucRx_Data via
 * Control_AnswerValue. These bool methods return true on failure. The rest send a device reset,
 * replay the current settings as mepar lines and change the device address the program uses.
 */
using System;

namespace Service_TEC_1089
{
    public partial class Form1
    {
        /// <summary>
        /// Sends command with the Control tab's id and instance (and value, with withValue) over the control
        /// channel and shows the outcome. True when it failed: the device refused it or did not answer.
        /// </summary>
        unsafe bool Control_Request(string command, bool query, bool withValue, uint value)
        {
            int id, instance;
            if (!int.TryParse(textBox_ControlParId.Text, out id) || !int.TryParse(textBox_ControlParInstance.Text, out instance))
            {
                label_ControlStatus.Text = "Id and instance must be numbers";
                return true;
            }
            // The request and, with withValue, the value's 8 hex characters share this 16-byte
            // buffer.
            byte* request = stackalloc byte[16];
            uint length = PAR_Request(request, command, id, instance);
            if (withValue)
            {
                AddUlHex(request + length, value);
                length += 8;
            }
            // Comparison binds tighter than the conditional: a query's result counts as failure
            // directly, while a set fails on any nonzero result.
            bool failed = query ? Control_Query(0, length, request) : Control_Set(0, length, request) != 0;
            // A nonzero ComErrorCode means the device answered with an error; otherwise the answer
            // was missing.
            label_ControlStatus.Text = !failed ? "OK" : ComErrorCode != 0 ? "Device error " + ComErrorCode : "Communication error";
            return failed;
        }

        unsafe uint Control_AnswerValue(int at)
        {
            fixed (byte* answer = ucRx_Data)
            {
                // The array is pinned so the hex field at offset at can be parsed in place.
                return HexToUl(answer + at);
            }
        }

        bool Control_ReadParameter()
        {
            if (Control_Request("?VR", true, false, 0))
            {
                return true;
            }
            uint value = Control_AnswerValue(0);
            // The same 32 bits are shown as a signed integer and through BitsFloat.
            label_ControlParInt.Text = ((int)value).ToString();
            label_ControlParFloat.Text = BitsFloat(value).ToString();
            return false;
        }

        bool Control_SetAsFloatParameter()
        {
            float value;
            if (!float.TryParse(textBox_ControlParValue.Text, out value))
            {
                label_ControlStatus.Text = "Value must be a number";
                return true;
            }
            // The float goes out as its bit pattern from FloatBits.
            return Control_Request("VS", false, true, FloatBits(value));
        }

        bool Control_SetAsintParameter()
        {
            int value;
            if (!int.TryParse(textBox_ControlParValue.Text, out value))
            {
                label_ControlStatus.Text = "Value must be an integer";
                return true;
            }
            // Negative integers keep their bits in the cast, so -1 is sent as 0xFFFFFFFF.
            return Control_Request("VS", false, true, (uint)value);
        }

        /// <summary>Limits answer: format (0 float, 1 integer), minimum and maximum.</summary>
        bool Control_ReadLimit()
        {
            if (Control_Request("?VL", true, false, 0))
            {
                return true;
            }
            // Each limit is an 8-character hex field: the minimum at offset 2 and the maximum at
            // offset 10, after the format character at offset 1.
            uint min = Control_AnswerValue(2), max = Control_AnswerValue(10);
            label_ControlLimits.Text = ucRx_Data[1] == '0'
                ? BitsFloat(min) + " .. " + BitsFloat(max)
                : (int)min + " .. " + (int)max;
            return false;
        }

        /// <summary>Restarts the device over the control channel; the link loss that follows falls in the reset window.</summary>
        unsafe bool Control_SendReset()
        {
            byte* request = stackalloc byte[2];
            request[0] = (byte)'R';
            request[1] = (byte)'S';
            // Set before sending, so it is already in place when the link drops; the send's result
            // is ignored and the method always returns true.
            Module1.ResetPending = true;
            Control_Set(0, 2, request);
            CommError();
            return true;
        }

        /// <summary>Sends the current settings, as the mepar file holds them, to the device.</summary>
        void Send_mepar_FileString()
        {
            // Cleared first, so the lines parsed below hold only what these two PAR_Config calls
            // leave in it.
            meparData = "";
            PAR_Config(2);
            PAR_Config(10);
            // Each line is "id instance value"; "100 1 -5" writes -5, as its 32-bit pattern, to id
            // 100, instance 1. A malformed line throws from int.Parse.
            foreach (string line in meparData.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] field = line.Split(' ');
                if (!PAR_Write(int.Parse(field[0]), int.Parse(field[1]), (uint)int.Parse(field[2])))
                {
                    // Stops at the first failed write; the writes before it stay on the device.
                    return;
                }
            }
        }

        /// <summary>The device address the program talks to from now on.</summary>
        void ChangeServiceCommunication()
        {
            byte address;
            // A value that is not a number from 0 to 255 leaves the address unchanged.
            if (byte.TryParse(textBox_ServiceComAddress.Text, out address))
            {
                Module1.DeviceAddress = address;
            }
        }

        void ServiceSpecialFunctions()
        {
            byte address;
            if (Module1.SetAddressRequest)
            {
                // Cleared first, so each request is tried once even when the write fails.
                Module1.SetAddressRequest = false;
                // The program switches to the new address only after the device accepted the
                // write.
                if (byte.TryParse(textBox_SetAddress.Text, out address) && PAR_Write(2051, 1, address, 255))
                {
                    Module1.DeviceAddress = address;
                }
            }
            // Runs on every call, whether or not an address change was requested.
            ChekAdsSelfTestTriggerButtons();
        }
    }
}
