/*
 * Builds FCP command frames as byte arrays and hands each one to the shared PortManager through
 * sendCommand. Commands with no arguments send fixed byte tables. The file commands write a text
 * keyword, space-separated fields and a closing byte into a buffer sized in advance, with a
 * running index marking the next free slot and addString copying text into it. FCPManager creates
 * one instance over the same PortManager and StateClass it owns, and it calls the senders it uses
 * only after StateClass.setAction has accepted the matching command.
 */
using System;


namespace FCPLibrary
{
    /// <summary>
    /// Holds no state beyond the two collaborators, so every send method builds a fresh buffer on
    /// each call.
    /// </summary>
    class DataSender
    {

        private PortManager portManager;
        private StateClass stateClass;

        public DataSender(PortManager portManager, StateClass stateClass)
        {
            this.portManager = portManager;
            this.stateClass = stateClass;
        }


        #region Commands to send

        public void sendGETLST()
        {
            // The frame bytes are fixed, and the table goes straight to sendCommand; the other
            // argument-free senders follow the same nine-byte pattern.
            CommandToSend toSend = new CommandToSend(new byte[] { 123, 102, 71, 69, 84, 76, 83, 84, 125 });
            portManager.sendCommand(toSend);
        }

        public void sendGETLLT()
        {
            CommandToSend toSend = new CommandToSend(new byte[] { 123, 102, 71, 69, 84, 76, 76, 84, 125 });
            portManager.sendCommand(toSend);
        }

        public void sendSNDPKA()
        {
            CommandToSend toSend = new CommandToSend(new byte[] { 123, 102, 83, 78, 68, 80, 75, 65, 125 });
            portManager.sendCommand(toSend);
        }

        public void sendCHKSTT()
        {
            CommandToSend toSend = new CommandToSend(new byte[] { 123, 102, 67, 72, 75, 83, 84, 84, 125 });
            portManager.sendCommand(toSend);
        }

        public void sendCHKSER()
        {
            CommandToSend toSend = new CommandToSend(new byte[] { 123, 102, 67, 72, 75, 83, 69, 82, 125 });
            portManager.sendCommand(toSend);
        }

        public void sendStartCommandBL14()
        {
            // This table differs in length and layout from the nine-byte command frames and is
            // sent unchanged.
            CommandToSend toSend = new CommandToSend(new byte[] { 27, 2, 15, 0, 255, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 16, 17, 18 });
            portManager.sendCommand(toSend);

            // Only this sender touches StateClass: right after the bytes go out it calls
            // setRespond with a STARTFCP state and 0, without waiting for anything read back from
            // the port.
            stateClass.setRespond(new CommandState(CommandState.Commad.STARTFCP), 0);
        }

        public void sendCLSSTT()
        {
            CommandToSend toSend = new CommandToSend(new byte[] { 123, 102, 67, 76, 83, 83, 84, 84, 125 });
            portManager.sendCommand(toSend);
        }

        public void sendDELFIL(byte[] guid)
        {
            // 42 bytes = 9 for the keyword with its trailing space, 32 for the GUID and 1 for the
            // closing byte, so guid must hold at least 32 bytes; any bytes past the 32nd are
            // ignored.
            byte[] buffText = new byte[42];
            int index = addString(ref buffText, 0, "{fDELFIL ");


            for (int i = 0; i < 32; i++)
            {
                buffText[index] = guid[i];
                index++;
            }
            // The closing byte lands at index 41, the last slot, so the buffer ends exactly full.
            buffText[index] = 125;
            index++;

            CommandToSend toSend = new CommandToSend(buffText);
            portManager.sendCommand(toSend);
        }

        public void sendGETFIL(byte[] guid)
        {
            // Same 42-byte layout as sendDELFIL; only the keyword differs.
            byte[] buffText = new byte[42];
            int index = addString(ref buffText, 0, "{fGETFIL ");

            for (int i = 0; i < 32; i++)
            {
                buffText[index] = guid[i];
                index++;
            }

            buffText[index] = 125;
            index++;

            CommandToSend toSend = new CommandToSend(buffText);
            portManager.sendCommand(toSend);
        }

        public void sendSETFIL(FileInf fileInf, int fileSize)
        {
            // The 89 fixed bytes assume a 32-byte GUID and a 19-byte Date: keyword 9, size 8, GUID
            // 32, Date 19, status 4, translation id 2 x 4, name length 2, six separating spaces
            // and the closing brace. The name then takes two hex characters per byte, so Name must
            // hold no more than NameSize bytes or the writes run past the array.
            byte[] buff = new byte[89 + 2 * fileInf.NameSize];
            int len = addString(ref buff, 0, "{fSETFIL ");
            int index = len;
            // The file size goes out as eight uppercase hex digits, e.g. 1500 becomes 000005DC.
            len = addString(ref buff, index, fileSize.ToString("X8"));
            index += len;
            len = addString(ref buff, index, " ");
            index += len;

            for (int i = 0; i < fileInf.GUID.Length; i++)
            {
                buff[index] = fileInf.GUID[i] ;
                index++;
            }
            len = addString(ref buff, index, " ");
            index += len;

            for (int i = 0; i < fileInf.Date.Length; i++)
            {
                buff[index] = fileInf.Date[i];
                index++;
            }

            len = addString(ref buff, index, " ");
            index += len;

            // Status is written as four hex digits and the translation id as eight, the same
            // widths FileInf.setFromByte reads back.
            len = addString(ref buff, index, fileInf.Status.ToString("X4"));
            index += len;

            len = addString(ref buff, index, " ");
            index += len;

            len = addString(ref buff, index, fileInf.TranslateId.ToString("X8"));
            index += len;

            len = addString(ref buff, index, " ");
            index += len;

            len = addString(ref buff, index, fileInf.NameSize.ToString("X2"));
            index += len;

            len = addString(ref buff, index, " ");
            index += len;

            // Each name byte becomes two uppercase hex characters, e.g. 0x4A is written as '4'
            // then 'A', so a name of NameSize bytes fills 2 * NameSize slots.
            for (int i = 0; i < fileInf.Name.Length; i++)
            {
                String hex = fileInf.Name[i].ToString("X2");

                buff[index] = (byte)(hex[0]);
                index++;
                buff[index] = (byte)(hex[1]);
                index++;
            }


            
            len = addString(ref buff, index, "}");
            index += len;

            CommandToSend toSend = new CommandToSend(buff);
            portManager.sendCommand(toSend); 
        }

        public void sendCHNFIL(FileInf fileInf)
        {
            // Same layout as sendSETFIL without the size field and its space, hence 80 = 89 - 9
            // fixed bytes.
            byte[] buff = new byte[80 + 2 * fileInf.NameSize];
            int len = addString(ref buff, 0, "{fCHNFIL ");
            int index = len;

            for (int i = 0; i < fileInf.GUID.Length; i++)
            {
                buff[index] = fileInf.GUID[i];
                index++;
            }
            len = addString(ref buff, index, " ");
            index += len;

            for (int i = 0; i < fileInf.Date.Length; i++)
            {
                buff[index] = fileInf.Date[i];
                index++;
            }

            len = addString(ref buff, index, " ");
            index += len;

            len = addString(ref buff, index, fileInf.Status.ToString("X4"));
            index += len;

            len = addString(ref buff, index, " ");
            index += len;

            len = addString(ref buff, index, fileInf.TranslateId.ToString("X8"));
            index += len;

            len = addString(ref buff, index, " ");
            index += len;

            len = addString(ref buff, index, fileInf.NameSize.ToString("X2"));
            index += len;

            len = addString(ref buff, index, " ");
            index += len;

            for (int i = 0; i < fileInf.Name.Length; i++)
            {
                String hex = fileInf.Name[i].ToString("X2");

                buff[index] = (byte)(hex[0]);
                index++;
                buff[index] = (byte)(hex[1]);
                index++;
            }

            len = addString(ref buff, index, "}");
            index += len;

            CommandToSend toSend = new CommandToSend(buff);
            portManager.sendCommand(toSend);
        }

        /// <summary>
        /// Sends the next chunk of buff starting at buffIndex and moves buffIndex past it, so
        /// repeated calls walk the whole buffer; lastSent and the flag field show whether this
        /// chunk reaches buffSize. Example with buffSize 1000 and sendMaxSize 256: from index 512
        /// it sends 256 bytes with flag 00 and leaves buffIndex at 768; the next call finds 768 +
        /// 256 &gt;= 1000, sends 232 bytes with flag 01 and sets lastSent.
        /// </summary>
        public void sendNXTPKD(byte[] buff, int buffSize, ref int buffIndex, int sendMaxSize, ref bool lastSent)
        {
            int leftBuff = sendMaxSize;
            int last = 0;
            // Reset first, so a chunk that is not the last reports false even if the caller passed
            // in true.
            lastSent = false;


            //sprawdzmy czy nie wychodzimy poza bufor        
            if ((buffIndex + leftBuff) >= buffSize)
            {
                // gdy chcemy wyjsc poza rozmiar
                leftBuff = buffSize - buffIndex;
                // The >= test also marks as last a chunk that ends exactly at buffSize; if
                // buffIndex already equals buffSize, an empty chunk with flag 01 is sent.
                last = 1;
                lastSent = true;
            }

            // 18 fixed bytes: keyword 9, flag 2, length 4, two spaces and the closing byte. The
            // length field is four hex digits, so a chunk longer than 65535 bytes would need more
            // characters than this size allows.
            byte[] buffText = new byte[18 + leftBuff];

            int len = addString(ref buffText, 0, "{fNXTPKD ");
            int index = len;

            len = addString(ref buffText, index, last.ToString("X2"));
            index += len;

            len = addString(ref buffText, index, " ");
            index += len;

            len = addString(ref buffText, index, leftBuff.ToString("X4"));
            index += len;

            len = addString(ref buffText, index, " ");
            index += len;

            for (int i = 0; i < leftBuff; i++)
            {
                buffText[index] = buff[buffIndex];
                index++;
                buffIndex++;
            }


            buffText[index] = 125;
            index++;

            CommandToSend toSend = new CommandToSend(buffText);
            portManager.sendCommand(toSend);
        }

        /// <summary>
        /// Copies text one char per byte, keeping only the low eight bits of each char, and returns
        /// the count written so callers can advance their index. It never resizes tab, so the
        /// caller must size the buffer for the whole frame.
        /// </summary>
        private int addString(ref byte[] tab, int index, String text)
        {
            for (int i = 0; i < text.Length; i++)
            {
                tab[index + i] = (byte)text[i];
            }
            return text.Length;
        }

        #endregion

    }
}
