/*
 * Drives a USB HID reader through numbered command steps and reads tag IDs out of its replies.
 * cmd_index is the step counter that all the code shares. doTimer sends the command for the
 * current step, send moves it on by one once the data went out, and parserUID, called for each
 * reply, checks reply bytes and moves it on, back or to another step. Steps with no case in
 * doTimer send nothing, so the machine waits there until a reply arrives. Fields such as tag_type,
 * pin and isC0112 carry what one reply learned into later commands.
 */
using System;
using System.Windows.Forms;

namespace UsbLibrary
{
    public class Ixvetro
    {
        /// <summary>
        /// Current step. Roughly, 0 to 0x4d is setup, 0x4e to 0x7b is the loop around steps 0x50
        /// and 0x56, 0x100 to 0x11a is find, 0x120 to 0x125 is read, and 0x130 and up is write. It
        /// starts at the default 0, so setup runs as soon as doTimer is called.
        /// </summary>
        private int cmd_index;
        /// <summary>
        /// Holds the device objects. send uses SpecifiedDevice64 in a 64-bit process and
        /// SpecifiedDevice otherwise, and sends nothing while the chosen one is null.
        /// </summary>
        private UsbHidPort usb;

        /// <summary>
        /// Starts as NOSIGNAL. Step 0x51 is the only place that changes it, to FIND, and it also
        /// gates the fe handling there.
        /// </summary>
        private STATE state;
        /// <summary>
        /// Counts fe replies in a row at step 0x51. Any other reply there sets it back to 0.
        /// </summary>
        private int feCount;
        /// <summary>
        /// Taken from byte 12 of a reply at step 0x51 and set to 0 by length 24 or 23 replies.
        /// doTimer writes it with IntTo2byteHex into the commands of steps 0x70, 0x74, 0x78 and
        /// 0x7a.
        /// </summary>
        private int pin;

        /// <summary>
        /// 1 picks the c0 01 01 branch started at step 0x50 and 0 picks the c0 01 00 branch started
        /// at step 0x56. This also changes which commands steps 0x70 and 0x51 use.
        /// </summary>
        private int isC0112;

        /// <summary>
        /// The standard being tried, numbered 1 to 4 in the order of tagType's bits, with 0 for
        /// none; it is not the enum value. For example, tag15693 (bit 4) gives 3 and tagFelica (bit
        /// 8) gives 4. parserUID puts it in front of each result.
        /// </summary>
        private int tag_type;
        /// <summary>
        /// Bit mask of the standards find was asked for. Step 0x103 and the rotation at 0x10d and
        /// 0x10f choose tag_type from it.
        /// </summary>
        private tagType tag;
        /// <summary>
        /// Bytes still expected in a tagFelica answer that spans several replies at step 0x106. -1
        /// means the total has not been read yet.
        /// </summary>
        private int in_data_len;

        /// <summary>
        /// Eight reply bytes taken at step 0x10a, each written as a space and two hex digits. Step
        /// 0x119 appends them to its command. It is empty when 0x10a got no such reply.
        /// </summary>
        private string retKEY;

        private enum STATE
        {
            NOSIGNAL = 0,
            FIND,
            SEND,
            RECIVE
        }

        /// <summary>
        /// Each value is a single bit, so find can take several at once; for example, 5 asks for
        /// 14443A and 15693.
        /// </summary>
        public enum tagType
        {
            NOTAG = 0,
            tag14443A = 1,
            tag14443B = 2,
            tag15693 = 4,
            tagFelica = 8,
        }

        /// <summary>
        /// cmd_index keeps its default of 0 and state starts as NOSIGNAL, so the first doTimer call
        /// already sends step 0's command.
        /// </summary>
        public Ixvetro(UsbHidPort usb0)
        {
            this.usb = usb0;

            isC0112 = 1;
            in_data_len = -1;
            retKEY = "";
        }
        /// <summary>
        /// tag0 is a tagType bit mask. on starts the find sequence at 0x100 from the first
        /// requested standard, and off jumps to 0x200, which has no case in doTimer, so nothing
        /// more is sent.
        /// </summary>
        public void find(bool on, int tag0)
        {
            tag = (tagType)tag0;
            if (on)
            {
                // With tag_type at 0, step 0x103 picks the lowest requested standard.
                tag_type = 0;
                cmd_index = 0x100;
            }
            else
            {
                cmd_index = 0x200;
            }
        }
        /// <summary>
        /// Commands at 0x120, 0x122 and 0x124 go out only for tag_type 3. For any other tag_type
        /// doTimer sends nothing at 0x120, so cmd_index moves only when some reply arrives.
        /// </summary>
        public void read()
        {
            cmd_index = 0x120;
        }
        /// <summary>
        /// Step 0x130 sends its command only when tag_type is 3.
        /// </summary>
        public void write()
        {
            cmd_index = 0x130;
        }

        /// <summary>
        /// Parses space-separated hex bytes, sends them and then advances cmd_index. A failed parse
        /// or send, or no device to send to, is swallowed, so the index then stays where it was and
        /// the same step is retried on the next tick.
        /// </summary>
        private void send(String cmd)
        {
            try
            {
                // Empty tokens from doubled or trailing spaces are skipped but still take a slot,
                // so they come out as 0 bytes; for example, "01  02" gives 01 00 02.
                String[] args = cmd.Split(' ');
                byte[] cmdInfo = new byte[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    if (args[i] != "")
                    {
                        // Each token must be hex no larger than ff. A larger value makes
                        // Convert.ToByte throw, and the whole command is dropped.
                        int temp = Int32.Parse(args[i], System.Globalization.NumberStyles.HexNumber);
                        cmdInfo[i] = System.Convert.ToByte(temp);
                    }
                }
                // IntPtr.Size is 8 only in a 64-bit process, and that decides which device object
                // is used.
                if (IntPtr.Size == 8)
                {
                    if (usb.SpecifiedDevice64 != null)
                    {
                        usb.SpecifiedDevice64.SendData(cmdInfo);
                        // cmd_index moves only after SendData returns without throwing.
                        cmd_index++;
                    }
                }
                else
                {

                    if (usb.SpecifiedDevice != null)
                    {
                        usb.SpecifiedDevice.SendData(cmdInfo);
                        cmd_index++;
                    }
                }
            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// Called for each reply. It returns "n," with the current tag_type, followed by the ID hex
        /// when this reply carried one, and moves cmd_index to the next step. Indexes 0x4c and below
        /// are never checked.
        /// </summary>
        public String parserUID(DataRecievedEventArgs args)
        {

            // The prefix comes from tag_type alone, so every return carries it, even when no ID
            // follows. tag_type 0 gives an empty string.
            String uid = "";
            if (tag_type == 1)
            {
                uid = "1,";
            }
            else if (tag_type == 2)
            {
                uid = "2,";
            }
            else if (tag_type == 3)
            {
                uid = "3,";
            }
            else if (tag_type == 4)
            {
                uid = "4,";
            }
            // The paths below read args.data up to index 22 (a seven-byte 14443A ID), so replies
            // must be long enough for the path they take.
            if (cmd_index > 0x4c)
            {
                // A reply whose bytes 2 to 4 are 05 00 44 acknowledges a command. At the listed
                // steps it advances the machine; at other steps the code below still handles it.
                if (args.data[2] == 0x05 && args.data[3] == 0 && args.data[4] == 0x44)
                {
                    if ((cmd_index < 0x50) || (cmd_index == 0x57) || (cmd_index == 0x59) ||
                        (cmd_index == 0x71) || (cmd_index == 0x73) || (cmd_index == 0x75) || (cmd_index == 0x77)
                        || (cmd_index == 0x79) || (cmd_index == 0x7b))
                    {
                        // Steps 0x59 and the odd ones from 0x71 to 0x7b end a pass and loop back
                        // to restart at step 0x50.
                        if (cmd_index == 0x59)
                        {
                            cmd_index = 0x50;
                        }
                        else if ((cmd_index == 0x71) || (cmd_index == 0x73) || (cmd_index == 0x75) || (cmd_index == 0x77)
                                                             || (cmd_index == 0x79)
                                                              || (cmd_index == 0x7b))
                        {
                            cmd_index = 0x50;
                        }
                        else if ((cmd_index == 0x4f) && (args.data[6] == 0xc4))
                        {
                            // Worked trace: steps 0x4c and 0x4d send on consecutive calls, and the
                            // first ack at 0x4e gives 0x4f. The second ack then goes to 0x56 when
                            // byte 6 is c4, and to 0x50 otherwise.
                            cmd_index = 0x56;
                        }
                        else
                        {
                            cmd_index++;
                        }
                        return uid;
                    }
                }


                // In the find range, each case below handles one awaited reply. need says whether
                // the step then moves on by one at the end. Cases that set cmd_index themselves
                // either clear need or keep it, which adds one to the value they set.
                if ((cmd_index > 0x100) && (cmd_index < 0x120))
                {

                    String temp = "";
                    bool need=true;
                    // This is the reply to step 0x109. For tag_type 3, a length 0f reply gives
                    // bytes 9 to 16 as retKEY and jumps to 0x119 to send them. Any other reply
                    // clears retKEY and moves to 0x10b.
                    if (cmd_index == 0x10a)
                    {

                        if (tag_type == 3 & args.data[2] == 0x0f)
                        {
                            for (int i = 9; i < 17; i++)
                            {
                                temp += " " + IntTo2byteHex(args.data[i]);
                            }
                            retKEY = temp;
                            need = false;
                            cmd_index = 0x119;
                        }
                        else
                        {
                            retKEY = "";
                        }
                    }
                    else if (cmd_index == 0x11a)
                    {

                        // This is the reply to step 0x119. The same eight-byte field, now without
                        // spaces, is appended to uid, and the next step is 0x10b whatever the
                        // reply was.
                        if (tag_type == 3 & args.data[2] == 0x0f)
                        {
                            for (int i = 9; i < 17; i++)
                            {
                                temp += IntTo2byteHex(args.data[i]);
                            }
                            uid += temp;

                        }
                        need = false;
                        cmd_index = 0x10b;
                    }
                    else if (cmd_index == 0x10c)
                    {
                        //14443A
                        if (tag_type == 1 && args.data[6] == 00)
                        {
                            // This is the reply to 0x10b for 14443A. When byte 6 is 0, byte 10
                            // picks the ID length: 04 gives four bytes at 16 to 19, and 44 gives
                            // seven bytes at 16 to 22. Setting 0x112 here, plus the increment
                            // below, gives 0x113. A nonzero byte 6 simply moves on to 0x10d.
                            if (args.data[10] == 0x04)
                            {
                                for (int i = 16; i < 20; i++)
                                {
                                    temp += IntTo2byteHex(args.data[i]);
                                }
                                uid += temp;
                            }
                            else if (args.data[10] == 0x44)
                            {
                                for (int i = 16; i < 23; i++)
                                {
                                    temp += IntTo2byteHex(args.data[i]);
                                }
                                uid += temp;
                            }
                            cmd_index = 0x112;
                        }


                    }
                    else if (cmd_index == 0x106)
                    {
                        // This is the reply to step 0x105, and need starts false so that only
                        // branches that set it move on. For 14443B, a zero byte 6 appends four
                        // bytes at 10 to 13; otherwise the step jumps to 0x10b. For 15693, a
                        // length 10 reply appends bytes 12 to 19, and the step moves on either
                        // way.
                        need = false;
                        if (tag_type == 2)
                        {
                            if (args.data[6] == 0x00)
                            {
                                for (int i = 10; i < 14; i++)
                                {
                                    temp += IntTo2byteHex(args.data[i]);
                                }
                                uid += temp;
                                need = true;
                            }
                            else
                            {
                                cmd_index = 0x10b;
                            }
                        }
                        else if (tag_type == 3)
                        {
                            if (args.data[2] == 0x10)
                            {
                                for (int i = 12; i < 20; i++)
                                {
                                    temp += IntTo2byteHex(args.data[i]);
                                }
                                uid += temp;
                            }
                            need = true;
                        }
                        else if (tag_type == 4)
                        {
                            // A tagFelica answer may span several replies. The first sets the
                            // total from byte 8, each reply subtracts its length in byte 2, and
                            // the step stays until the count reaches 0 or below. For example, byte
                            // 8 of 0x20 with replies of length 0x0f and 0x12 leaves 17, then -1,
                            // so the second reply moves on.
                            if (in_data_len < 0)
                            {
                                in_data_len = args.data[8];
                            }
                            in_data_len -= args.data[2];
                            if (in_data_len <= 0)
                            {
                                need = true;
                            }
                            else
                            {
                                need = false;
                            }
                        }
                        else
                        {
                            need = true;
                        }
                    }
                    // After the reply to step 0x107, 14443B and tagFelica skip 0x109 to 0x10c and
                    // go straight to 0x10d.
                    if (tag_type == 2 || tag_type == 4)
                    {
                        if (cmd_index == 0x108)
                        {
                            cmd_index = 0x10d;
                            return uid;
                        }
                    }
                    // The 14443A reply to step 0x113 goes back to 0x10b. So 0x10b, 0x10c and 0x113
                    // repeat until byte 6 of the 0x10c reply is nonzero.
                    if (tag_type == 1 && cmd_index == 0x114)
                    {
                        cmd_index = 0x10b;
                    }
                    else if (need)
                    {
                        cmd_index++;
                    }
                }
                else if ((cmd_index >= 0x120) && (cmd_index < 0x130))
                {
                    // Each read reply moves the step by one, so 0x121 and 0x123 lead to the next
                    // send. Only the reply at 0x125 can append the eight bytes at 12 to 19 of a
                    // length 10 reply.
                    String temp = "";
                    if (cmd_index == 0x125)
                    {

                        if (tag_type == 3 & args.data[2] == 0x10)
                        {
                            for (int i = 12; i < 20; i++)
                            {
                                temp += IntTo2byteHex(args.data[i]);
                            }
                            uid += temp;
                        }

                    }
                    cmd_index++;
                }
                else if ((cmd_index == 0x51) && (args.data[2] < 0x3d))
                {
                    if (args.data[6] == 0xfe)
                    {
                        feCount++;
                        // In c0 01 01 mode, an fe reply always re-sends step 0x50. In the other
                        // mode, six fe replies in a row while there is no signal restart at 0x4c.
                        if (isC0112 == 1)
                        {
                            feCount = 0;
                            cmd_index--;
                        }
                        else if ((state == STATE.NOSIGNAL) & feCount == 6)
                        {
                            feCount = 0;
                            cmd_index = 0x4c;
                        }
                        else if (state == STATE.NOSIGNAL)
                        {

                            cmd_index--;
                        }
                    }
                    else
                    {
                        // A byte 6 other than 00, or a length not listed below, leaves cmd_index
                        // at 0x51 to wait for another reply.
                        feCount = 0;
                        if (args.data[6] == 0x00)
                        {
                            // The reply length in byte 2 picks the next step. Lengths 0b and 0f
                            // carry a value in byte 12 that is used as pin in later commands.
                            if (args.data[2] == 0x24 || args.data[2] == 0x23)
                            {
                                // With pin cleared, step 0x70 in c0 01 01 mode sends 00 in its
                                // place.
                                pin = 0;
                                cmd_index = 0x70;
                            }
                            else if (args.data[2] == 0x0a)
                            {
                                // Lengths 0a and 09 lead to fixed commands at 0x72 and 0x76. Their
                                // acks at 0x73 and 0x77 return to 0x50.
                                cmd_index = 0x72;
                            }
                            else if (args.data[2] == 0x09)
                            {
                                cmd_index = 0x76;
                            }
                            else if (args.data[2] == 0x0b)
                            {
                                pin = args.data[12];
                                if (isC0112 == 1)
                                {
                                    // The first 0b reply while there is no signal sets FIND and
                                    // runs the longer step 0x74 or 0x78. Later 0b replies use the
                                    // short step.
                                    if (state == STATE.NOSIGNAL)
                                    {
                                        state = STATE.FIND;
                                        cmd_index = 0x74;
                                    }
                                    else
                                    {
                                        cmd_index = 0x70;
                                    }
                                }
                                else
                                {
                                    if (state == STATE.NOSIGNAL)
                                    {
                                        state = STATE.FIND;
                                        cmd_index = 0x78;
                                    }
                                    else
                                    {
                                        cmd_index = 0x7a;
                                    }
                                }
                            }
                            else if (args.data[2] == 0x0f)
                            {
                                pin = args.data[12];
                                if (isC0112 == 1)
                                {
                                    cmd_index = 0x70;
                                }
                                else
                                {
                                    cmd_index = 0x7a;
                                }
                            }
                        }
                    }
                }
                else if (((cmd_index == 0x51) && (args.data[2] == 0x3d)) && (args.data[3] == 0))
                {
                    // A full 61-byte reply at step 0x51 moves on only when byte 4 is 44.
                    if ((cmd_index == 0x51) && (args.data[4] == 0x44))
                    {
                        cmd_index++;
                    }
                }
                else if ((cmd_index != 0x52) || (args.data[2] != 0x3d) || (args.data[3] != 0))
                {
                    // A short reply at step 0x52 goes to 0x56 or 0x58 depending on the mode.
                    if ((cmd_index == 0x52) && (args.data[2] < 0x3d))
                    {
                        if (isC0112 == 1)
                        {
                            cmd_index = 0x56;
                        }
                        else
                        {
                            cmd_index = 0x58;
                        }
                    }
                }
            }
            // Every path that did not return above ends here, with the prefix and any ID text
            // gathered.
            return uid;

        }

        /// <summary>
        /// Called repeatedly. Each call sends at most one command, the one for cmd_index, and lets
        /// send move the step on. Steps with no case do nothing, which is how the machine waits for
        /// parserUID. Cases that set cmd_index after sending override send's increment whether or
        /// not the send went out.
        /// </summary>
        public void doTimer()
        {
            switch (cmd_index)
            {
                // Steps 0 to 0x4d all have cases, so they go out one per call without waiting for
                // replies, and parserUID ignores replies up to 0x4c.
                case 0:
                    this.send("00 07 04 03 01 04 04");
                    break;
                case 1:
                    this.send("00 01 05 00 67 00 00 00 03");
                    break;
                case 2:
                    this.send("00 02 05 00 66 00 00 00 40");
                    break;
                case 3:
                    this.send("00 03 06 00 44 00 01 00 03 14");
                    break;
                case 4:
                    this.send("00 04 06 00 69 00 01 00 01 00");
                    break;
                case 5:
                    this.send("00 05 06 00 69 00 01 00 01 01");
                    break;
                case 6:
                    this.send("00 06 07 00 e8 00 02 00 00 2a e0");
                    break;
                case 7:
                    this.send("00 07 06 00 69 00 01 00 01 2a");
                    break;
                case 8:
                case 9:
                case 0x0a:
                case 0x0b:
                case 0x0c:
                case 0x0d:
                case 0x0e:
                case 0x0f:
                case 0x10:
                case 0x11:
                case 0x12:
                case 0x13:
                case 0x14:
                case 0x15:
                case 0x16:
                case 0x17:
                case 0x18:
                case 0x19:
                case 0x1a:
                case 0x1b:
                case 0x1c:
                case 0x1d:
                case 0x1e:
                case 0x1f:
                case 0x20:
                case 0x21:
                case 0x22:
                case 0x23:
                case 0x24:
                case 0x25:
                case 0x26:
                case 0x27:
                case 0x28:
                case 0x29:
                case 0x2a:
                case 0x2b:
                case 0x2c:
                case 0x2d:
                case 0x2e:
                case 0x2f:
                    // The step number is the second byte, and the step less 8 is the last byte.
                    // For example, step 0x10 sends 00 10 06 00 69 00 01 00 01 08, and step 0x2f
                    // ends in 27.
                    this.send("00 " + IntTo2byteHex(cmd_index) + " 06 00 69 00 01 00 01 " + IntTo2byteHex(cmd_index - 8));
                    break;
                case 0x30:
                case 0x31:
                case 0x32:
                case 0x33:
                case 0x34:
                case 0x35:
                case 0x36:
                case 0x37:
                case 0x38:
                case 0x39:
                case 0x3a:
                case 0x3b:
                case 0x3c:
                case 0x3d:
                case 0x3e:
                case 0x3f:
                case 0x40:
                case 0x41:
                case 0x42:
                case 0x43:
                case 0x44:
                    // Here the last byte is the step less 7, so 0x30 ends in 29 and 0x44 ends in
                    // 3d; step 0x45 below ends in 3f.
                    this.send("00 " + IntTo2byteHex(cmd_index) + " 06 00 69 00 01 00 01 " + IntTo2byteHex(cmd_index - 7));
                    break;
                case 0x45:
                    this.send("00 " + IntTo2byteHex(cmd_index) + " 06 00 69 00 01 00 01 " + IntTo2byteHex(cmd_index - 6));
                    break;
                case 0x46:
                    // Steps 0x46 to 0x4b repeat the commands of steps 0, 1, 2, 5, 6 and 7. For all
                    // but the first, only the second byte is changed.
                    this.send("00 07 04 03 01 04 04");
                    break;
                case 0x47:
                    this.send("00 46 05 00 67 00 00 00 03");
                    break;
                case 0x48:
                    this.send("00 47 05 00 66 00 00 00 40");
                    break;
                case 0x49:
                    this.send("00 4a 06 00 69 00 01 00 01 01");
                    break;
                case 0x4a:
                    this.send("00 4b 07 00 e8 00 02 00 00 2a e0");
                    break;
                case 0x4b:
                    this.send("00 4c 06 00 69 00 01 00 01 2a");
                    break;
                // Step 0x4c is also where parserUID restarts after six fe replies at step 0x51.
                case 0x4c:
                    this.send("00 4d 07 00 44 00 02 00 02 15 d6");
                    break;
                case 0x4d:
                    this.send("00 4e 07 00 44 00 02 00 01 15 d8");
                    break;
                case 0x50:
                    // Both step 0x50 and step 0x56 reset the counters and pin before starting their
                    // own branch.
                    isC0112 = 1;
                    feCount = 0;
                    pin = 0;
                    this.send("00 d1 09 00 44 00 04 00 00 c0 01 01 02");
                    break;
                // Its ack at 0x57 leads to 0x58. The ack of 0x58's command, at 0x59, returns to
                // 0x50, which sets isC0112 back to 1.
                case 0x56:
                    isC0112 = 0;
                    feCount = 0;
                    pin = 0;
                    this.send("00 d4 09 00 44 00 04 00 00 c0 01 00 02");
                    break;
                case 0x58:
                    this.send("00 d5 06 00 44 00 01 00 00 c3");
                    break;
                // In c0 01 01 mode, pin becomes byte 13 of the command; otherwise a fixed command
                // is sent. Either way, the ack at 0x71 returns to 0x50.
                case 0x70:
                    if (isC0112 == 1)
                    {
                        this.send("00 11 0c 00 44 00 07 00 00 c1 01 d4 06 " + IntTo2byteHex(pin) + " 00 00");
                        break;
                    }
                    this.send("00 41 25 00 44 00 20 00 00 c1 01 d5 01 01 02 03 04 05 06 07 08 09 0a 00 00 00 0c 32 46 66 6d 01 01 10 03 02 00 01 04 01 96");
                    break;

                case 0x72:
                    this.send("00 54 0b 00 44 00 06 00 00 c1 01 d4 06 90 07");
                    break;

                // pin is byte 13 here too, and the ack at 0x75 returns to 0x50.
                case 0x74:
                    this.send("00 13 21 00 44 00 1c 00 00 c1 01 d4 06 " + IntTo2byteHex(pin) + " 05 20 06 0f 75 72 6e 3a 6e 66 63 3a 73 6e 3a 73 6e 65 70 02 02 00 78");
                    break;

                case 0x76:
                    this.send("00 d3 0a 00 44 00 05 00 00 c1 01 d5 07 80");
                    break;

                // Steps 0x78 and 0x7a also put pin at byte 13. Their acks at 0x79 and 0x7b return
                // to 0x50.
                case 0x78:
                    this.send("00 e2 21 00 44 00 1c 00 00 c1 01 d5 07 " + IntTo2byteHex(pin) + " 05 20 06 0f 75 72 6e 3a 6e 66 63 3a 73 6e 3a 73 6e 65 70 02 02 00 78");
                    break;

                case 0x7a:
                    this.send("00 e4 0c 00 44 00 07 00 00 c1 01 d5 07 " + IntTo2byteHex(pin) + " 00 00");
                    break;

                case 0x7e:
                    this.send("00 18 06 00 44 00 01 04 00 c2");
                    break;

                case 0x80:
                    this.send("00 19 0c 00 44 00 07 00 00 c1 01 d4 06 00 00 00");
                    break;

                case 0x82:
                    this.send("00 1a 06 00 44 00 01 04 00 c2");
                    break;

                case 0x84:
                    this.send("00 1b 0c 00 44 00 07 00 00 c1 01 d4 06 01 00 00");
                    break;

                case 0x86:
                    this.send("00 1c 06 00 44 00 01 04 00 c2");
                    break;

                case 0x88:
                    this.send("00 1d 0c 00 44 00 07 00 00 c1 01 d4 06 02 00 00");
                    break;

                case 0x8a:
                    this.send("00 1e 06 00 44 00 01 04 00 c2");
                    break;

                case 0x8c:
                    this.send("00 1f 0c 00 44 00 07 00 00 c1 01 d4 06 03 00 00");
                    break;

                case 0x8e:
                    this.send("00 20 06 00 44 00 01 04 00 c2");
                    break;

                case 0x90:
                    this.send("00 21 0c 00 44 00 07 00 00 c1 01 d4 06 00 00 00");
                    break;

                //find
                case 0x100:
                    // Find starts here: 0x100 waits at 0x101 for one reply. Step 0x102 is followed
                    // by 0x103 on the next call unless a reply moves cmd_index first. After that,
                    // replies lead through 0x105, 0x107, 0x109 and 0x10b, and parserUID branches
                    // by tag_type.
                    this.send("00 00 06 00 69 00 01 00 01 23");
                    break;
                case 0x102:
                    this.send("00 02 07 00 c4 00 02 00 00 22 01");
                    break;
                case 0x103:
                    // Picks the first requested standard whose number is not below tag_type. After
                    // find (tag_type 0) that is the lowest one; after the rotation at 0x10d or
                    // 0x10f it keeps the one chosen there. For example, tag 12 gives tag_type 3.
                    // With no requested bit, nothing is sent and the machine restarts at step 0.
                    if (((tag & tagType.tag14443A) != 0) && tag_type <= 1)
                    {
                        tag_type = 1;
                        this.send("00 03 06 00 44 00 01 00 00 80");
                    }
                    else if (((tag & tagType.tag14443B) != 0) && tag_type <= 2)
                    {
                        tag_type = 2;
                        this.send("00 03 07 00 44 00 02 00 01 b0 28");
                    }
                    else if (((tag & tagType.tag15693) != 0) && tag_type <= 3)
                    {
                        tag_type = 3;
                        this.send("00 03 08 00 44 00 03 00 04 d0 00 80");
                    }
                    else if (((tag & tagType.tagFelica) != 0) && tag_type <= 4)
                    {
                        tag_type = 4;
                        this.send("00 03 07 00 44 00 02 00 01 f0 40");
                    }
                    else 
                    {
                        cmd_index = 0;
                    }
                    break;
                case 0x105:
                    if (tag_type == 1)
                    {
                        this.send("00 05 06 00 44 00 01 00 10 81");
                    }
                    else if (tag_type == 2)
                    {
                        this.send("00 05 09 00 44 00 04 00 0d b1 00 00 03");
                    }
                    else if (tag_type == 3)
                    {
                        this.send("00 05 06 00 44 00 01 00 a1 d3");
                    }
                    else if (tag_type == 4)
                    {
                        // The count for the replies at step 0x106 restarts for each pass.
                        in_data_len = -1;
                        this.send("00 05 0a 00 44 00 05 00 fe f1 0f ff ff 02");
                    }
                    break;
                case 0x107:
                    if (tag_type == 1)
                    {
                        this.send("00 07 07 00 44 00 02 00 00 8f 01");
                    }
                    else if (tag_type == 2)
                    {
                        this.send("00 07 0a 00 44 00 05 00 01 b2 00 00 00 00");

                    }
                    else if (tag_type == 3)
                    {
                        this.send("00 07 09 00 44 00 04 00 01 dd 02 00 0a");
                    }
                    else if (tag_type == 4)
                    {
                        this.send("00 07 07 00 44 00 02 00 00 ff 01");
                    }
                    break;
                case 0x109:
                    if (tag_type == 1)
                    {
                        this.send("00 09 06 00 44 00 01 00 00 a0");
                    }
                    else if (tag_type == 2)
                    {
                        this.send("00 09 09 00 44 00 04 00 0d b1 00 00 03");
                    }
                    else if (tag_type == 3)
                    {
                        this.send("00 09 09 00 44 00 04 00 0a dd 02 00 0c");
                    }
                    break;
                case 0x119:
                    if (tag_type == 3)
                    {
                        // retKEY begins with a space, so appending it keeps the tokens apart when
                        // send splits the command.
                        this.send("00 19 11 00 44 00 0c 00 0a dd 02 00 81" + retKEY);
                    }
                    break;

                case 0x10b:
                    if (tag_type == 1)
                    {
                        this.send("00 0b 07 00 44 00 02 00 11 a1 26");
                    }
                    else if (tag_type == 2)
                    {
                        this.send("00 0b 07 00 44 00 02 00 01 bf 01");
                    }
                    else if (tag_type == 3)
                    {
                        this.send("00 0b 07 00 44 00 02 00 00 df 01");
                    }
                    break;
                case 0x10d:
                    if (tag_type == 1)
                    {
                        this.send("00 0d 07 00 44 00 02 00 00 af 01");
                    }
                    else
                    {
                        // For tag_type above 1, this ends the pass. cmd_index is set to 0x102
                        // after the send, even if the send failed. tag_type then moves to the next
                        // requested standard above it, wrapping to the lowest. For example, with
                        // tag 10 (14443B and tagFelica), 2 goes to 4, and 4 wraps back to 2.
                        this.send("00 0d 07 00 c4 00 02 00 00 22 00");

                        if (tag_type > 1)
                        {
                            cmd_index = 0x102;
                            if ((tag & tagType.tag14443A) != 0 && tag_type < 1)
                            {
                                tag_type = 1;
                            }
                            else if ((tag & tagType.tag14443B) != 0 && tag_type < 2)
                            {
                                tag_type = 2;
                            }
                            else if ((tag & tagType.tag15693) != 0 && tag_type < 3)
                            {
                                tag_type = 3;
                            }
                            else if ((tag & tagType.tagFelica) != 0 && tag_type < 4)
                            {
                                tag_type = 4;
                            }
                            else
                            {
                                tag_type = 0;
                                if ((tag & tagType.tag14443A) != 0 && tag_type < 1)
                                {
                                    tag_type = 1;
                                }
                                else if ((tag & tagType.tag14443B) != 0 && tag_type < 2)
                                {
                                    tag_type = 2;
                                }
                                else if ((tag & tagType.tag15693) != 0 && tag_type < 3)
                                {
                                    tag_type = 3;
                                }
                                else if ((tag & tagType.tagFelica) != 0 && tag_type < 4)
                                {
                                    tag_type = 4;
                                }

                            }
                        }
                    }
                    break;

                case 0x10f:
                    // 14443A reaches this step after 0x10d's command and one reply, and rotates
                    // the same way. With tag 1 alone, tag_type wraps back to 1.
                    this.send("00 0f 07 00 c4 00 02 00 00 22 00");
                    cmd_index = 0x102;
                    if ((tag & tagType.tag14443A) != 0 && tag_type < 1)
                    {
                        tag_type = 1;
                    }
                    else if ((tag & tagType.tag14443B) != 0 && tag_type < 2)
                    {
                        tag_type = 2;
                    }
                    else if ((tag & tagType.tag15693) != 0 && tag_type < 3)
                    {
                        tag_type = 3;
                    }
                    else if ((tag & tagType.tagFelica) != 0 && tag_type < 4)
                    {
                        tag_type = 4;
                    }
                    else
                    {
                        tag_type = 0;
                        if ((tag & tagType.tag14443A) != 0 && tag_type < 1)
                        {
                            tag_type = 1;
                        }
                        else if ((tag & tagType.tag14443B) != 0 && tag_type < 2)
                        {
                            tag_type = 2;
                        }
                        else if ((tag & tagType.tag15693) != 0 && tag_type < 3)
                        {
                            tag_type = 3;
                        }
                        else if ((tag & tagType.tagFelica) != 0 && tag_type < 4)
                        {
                            tag_type = 4;
                        }

                    }
                    break;

                case 0x113:
                    if (tag_type == 1)
                    {
                        this.send("00 13 06 00 44 00 01 00 00 a3");
                    }

                    break;


                //read
                case 0x120:
                    if (tag_type == 3)
                    {
                        this.send("00 20 07 00 44 00 02 00 00 df 00");
                    }
                    break;
                case 0x122:
                    if (tag_type == 3)
                    {
                        this.send("00 22 08 00 44 00 03 00 04 d0 00 80");
                    }
                    break;
                case 0x124:
                    if (tag_type == 3)
                    {
                        this.send("00 24 06 00 44 00 01 00 a1 d2");
                    }
                    break;


                case 0x130:
                    if (tag_type == 3)
                    {
                        this.send("00 30 14 00 44 00 0f 00 02 d8 00 0a c4 81 4b 00 01 04 e0 02 00 00 00 22");
                    }
                    break;

                case 0x150:
                    if (tag_type == 3)
                    {
                        this.send("00 50 3d 00 44 00 0b 00 28 d7 00 0a c4 81 4b 00 01 04 e0 00 44 00 0b 00 28 d7 00 0a c4 81 4b 00 01 04 e0 01 44 00 0b 00 28 d7 00 0a c4 81 4b 00 01 04 e0 02 44 00 0b 00 28 d7 00 0a c4 81 4b 00 01");
                    }
                    break;

                case 0x152:
                    if (tag_type == 3)
                    {
                        this.send("00 52 3d 00 04 e0 03 44 00 0b 00 28 d7 00 0a c4 81 4b 00 01 04 e0 04 44 00 0b 00 28 d7 00 0a c4 81 4b 00 01 04 e0 05 44 00 0b 00 28 d7 00 0a c4 81 4b 00 01 04 e0 06 44 00 0b 00 28 d7 00 0a c4 81");
                    }
                    break;

            }
        }
        /// <summary>
        /// Writes value in lowercase hex with an even number of digits and no prefix. Digits are
        /// taken lowest first, then reversed, and one 0 is added in front when the count is odd.
        /// For example, 5 gives 05, 0x3f gives 3f, 0x100 gives 0100, and 0 or any negative value
        /// gives 00.
        /// </summary>
        private string IntTo2byteHex(int value)
        {
            int num = 0;
            char ch;
            string str = "";
            string str2 = "";
            for (; value > 0; value = value >> 4)
            {
                num = value & 15;
                if (num > 9)      //计算10-15的字符
                    ch = (char)((num - 10) + 'a');
                else
                    ch = (char)(num + '0');
                str = str + ch;
            }
            if (str == "")
                str = "0";
            int num1 = str.Length;
            if ((num1 % 2) == 1)
                str2 = "0";
            for (int i = num1 - 1; i >= 0; i--)
                str2 += str[i];
            return str2;
        }
        /// <summary>
        /// Each character in 0-9, a-f or A-F is first turned into its digit value. Any other
        /// character is used as its character code.
        /// </summary>
        private int HexToInt(int val1, int val2)
        {
            if ((val1 >= 'a' && val1 <= 'f'))
            {
                val1 = 10 + (val1 - 'a');
            }
            else if ((val1 >= 'A' && val1 <= 'F'))
            {
                val1 = 10 + (val1 - 'A');
            }
            else if (val1 >= '0' && val1 <= '9')
            {
                val1 = val1 - '0';
            }

            if ((val2 >= 'a') && (val2 <= 'f'))
            {
                val2 = 10 + (val2 - 'a');
            }
            else if ((val2 >= 'A') && (val2 <= 'F'))
            {
                val2 = 10 + (val2 - 'A');
            }
            else if (val2 >= '0' && val2 <= '9')
            {
                val2 = val2 - '0';
            }
            return (val1 << 8) + val2;
        }
    }
}
