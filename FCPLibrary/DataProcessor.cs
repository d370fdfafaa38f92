/*
 * Turns a device's reply byte stream into command results. processData appends incoming bytes to
 * dataList and loops on state.commad: while it is NONE, processNONE lets CommandDecoder recognise
 * a command header, and then that command's handler consumes complete fields from the front of
 * dataList and reports whether it advanced. Replies with several parts track their position in
 * subState. When a list or file header completes, stateSNDPKA is armed, so each later SNDPKA
 * packet goes to the matching download handler, which asks for the next packet until one with id 1
 * arrives. A positive SETFIL reply arms stateSNDPKD, so each SNDPKD header sends the next chunk of
 * fileToSend, and finished commands are reported through stateClass.setRespond and the
 * actionPerformed event.
 */
using System;
using System.Collections.Generic;

namespace FCPLibrary
{
    class DataProcessor
    {
        StateClass stateClass;
        DataSender dataSender;
        /// <summary>
        /// Step within the current multi-part reply. Handlers set it back to 0 when a reply
        /// completes, and processNONE zeroes it whenever a new command header is decoded.
        /// </summary>
        int subState;
        /// <summary>
        /// 0 after an OK reply and 1 after an ER reply or a rejection. It is passed along with
        /// response notifications and can be read through getError.
        /// </summary>
        int error = 0;

        /// <summary>
        /// Header fields of the SNDPKA packet being received: the id from two hex digits, the
        /// payload length from four hex digits, and how many payload bytes have been consumed so
        /// far.
        /// </summary>
        int pckId;
        int pckSize;
        int pckSizeIndex;

        /// <summary>
        /// Replaced with a new instance each time a CHKSER reply carries version digits.
        /// </summary>
        DeviceInfo deviceInfo = new DeviceInfo();
        /// <summary>
        /// Entry under construction in the listing parsers. It is kept in a field because its name
        /// can arrive split across two SNDPKA packets.
        /// </summary>
        FileInf file;
        /// <summary>
        /// Listing result. It is replaced with an empty list when a GETLST or GETLLT header
        /// completes and then filled one entry at a time as packets arrive.
        /// </summary>
        private List<FileInf> files;
        /// <summary>
        /// Guarded by _sync in both getResponse and setResponse.
        /// </summary>
        private int response;

        /// <summary>
        /// Upper bound handed to sendNXTPKD for each upload chunk.
        /// </summary>
        int PackedMaxSize = 90;
        /// <summary>
        /// Command whose reply is being parsed. NONE means the next bytes must start a new command
        /// header.
        /// </summary>
        private CommandState state = new CommandState(CommandState.Commad.NONE);
        /// <summary>
        /// Which download an incoming SNDPKA packet belongs to. It is set when a GETLST, GETLLT or
        /// GETFIL header completes, and cleared on the packet with id 1, on timeout or on abort.
        /// When it is NONE, packets go to processSNDPKA_Other and are discarded.
        /// </summary>
        private CommandState stateSNDPKA = new CommandState(CommandState.Commad.NONE);
        /// <summary>
        /// Set to SETFIL only after the device accepts a SETFIL. Until then, SNDPKD headers are
        /// ignored.
        /// </summary>
        private CommandState stateSNDPKD = new CommandState(CommandState.Commad.NONE);
        CommandDecoder decoder = new CommandDecoder();
        /// <summary>
        /// Received but unconsumed bytes. Handlers remove only what they have fully parsed, so a
        /// field split across reads waits here for the next processData call.
        /// </summary>
        private List<byte> dataList = new List<byte>();
        /// <summary>
        /// Payload bytes carried between packets. For listings, a record cut off at a packet
        /// boundary stays here until the next packet completes it.
        /// </summary>
        private List<byte> filRecord = new List<byte>();
        /// <summary>
        /// Created when the GETFIL header completes, so getFileContent needs a GETFIL reply to have
        /// been parsed first.
        /// </summary>
        private List<byte> fileContent;

        /// <summary>
        /// Upload source, set through setFileToSend before the SETFIL reply arrives. Its Index
        /// holds how far the upload has progressed between SNDPKD requests.
        /// </summary>
        private FileContent fileToSend;
        private bool action = false;
        private MainLog log = null;
        /// <summary>
        /// Total size announced in the GETFIL header. It is used as the denominator for download
        /// progress.
        /// </summary>
        private UInt32 fileSize = 0;
        private UInt16 numberOfFiles = 0;

        /// <summary>
        /// _sync guards response and _sync2 guards action, so the two flags can be accessed
        /// independently.
        /// </summary>
        private object _sync = new object();
        private object _sync2 = new object();


        /// <summary>
        /// Raised with the command that finished and the error code. Every raise site catches and
        /// logs handler exceptions so parsing can continue.
        /// </summary>
        public delegate void ActionPerformed(CommandState state, int error);
        public event ActionPerformed actionPerformed;

        public void setLog(MainLog log)
        {
            this.log = log;
        }

        public DataProcessor(StateClass stateClass, DataSender dataSender)
        {
            state = new CommandState(CommandState.Commad.NONE);
            this.stateClass = stateClass;
            this.dataSender = dataSender;
        }

        public bool getAction()
        {
            // The flag is read and reset to false in one locked step, so two callers can never
            // both see the same true value.
            bool r = false;
            lock (_sync2)
            {
                r = action;
                action = false;
            }
            return r;
        }

        public int getError()
        {
            return error;
        }

        public byte[] getFileContent()
        {
            // ToArray returns a copy, so callers cannot change the buffer that later packets
            // append to.
            return fileContent.ToArray();
        }

        public DeviceInfo getDeviceInfo()
        {
            return deviceInfo;
        }

        public void setFileToSend(FileContent file)
        {
            this.fileToSend = file;
        }

        public List<FileInf> getFiles()
        {
            // Returns the live list rather than a copy. Its contents are replaced when the next
            // listing header completes.
            return files;
        }

        public int getResponse()
        {
            int r = 0;
            lock (_sync)
            {
                r = response;
            }
            return r;
        }
        /// <summary>
        /// Only the response write is locked. The optional reset of error happens outside the lock.
        /// </summary>
        public void setResponse(int r, bool clearError = false)
        {
            lock (_sync)
            {
                response = r;
            }
            if (clearError == true)
                error = 0;
        }

        private bool processNONE()
        {
            // Asks the decoder for a command header at the front of dataList. validCount is how
            // many bytes it recognised, and they are dropped only when a command was found, so an
            // incomplete header stays buffered for the next call. The decoded command becomes the
            // current state, which sends the following bytes to that command's handler.
            bool proc = false;
            Int32 validCount = 0;
            CommandState cmd = decoder.decode(dataList, ref validCount);
            if (cmd.commad != CommandState.Commad.NONE)
            {
                state.commad = cmd.commad;
                dataList.RemoveRange(0, validCount);
                proc = true;
                subState = 0;
            }
            return proc;
        }

        /**************** GETFIL ******************/

        private bool processGETFIL()
        {
            // Reply is either "ER}" or "OK " followed by eight hex digits of file size and "}".
            // For example, "OK 0000012C}" sets fileSize to 300 and arms the SNDPKA download.
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 3)
                {
                    // Any other three-byte prefix leaves dataList untouched and reports no
                    // progress.
                    if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == ' ')
                    {
                        proc = true;
                        subState = 1;
                        dataList.RemoveRange(0, 3);
                        error = 0;

                    }
                    else if (dataList[0] == 'E' && dataList[1] == 'R' && dataList[2] == '}')
                    {
                        // A rejected request ends the command immediately. stateSNDPKA stays
                        // unarmed, so no packets are requested.
                        error = 1;
                        state.commad = CommandState.Commad.NONE;
                        proc = true;
                        dataList.RemoveRange(0, 3);
                        stateClass.setRespond(new CommandState(CommandState.Commad.GETFIL), error);
                        try
                        {
                            if (actionPerformed != null)
                                actionPerformed(new CommandState(CommandState.Commad.GETFIL), error);
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                                log.log("DP", 0, ex);
                        }
                    }
                }
            }
            else if (subState == 1)
            {
                if (dataList.Count >= 8)
                {
                    System.Text.StringBuilder recLen = new System.Text.StringBuilder();
                    for (int i = 0; i < 8; i++)
                        recLen.Append((char)dataList[i]);
                    // A non-hex character makes Parse throw. The exception is not caught here, so
                    // it leaves processData.
                    fileSize = UInt32.Parse(recLen.ToString(), System.Globalization.NumberStyles.HexNumber);
                    dataList.RemoveRange(0, 8);
                    proc = true;
                    subState = 2;
                }
    
            }
            else if (subState == 2)
            {
                if (dataList.Count >= 1)
                {
                    // The "}" terminator completes the header. The download is armed and
                    // fileContent is reset before sendSNDPKA asks for the first packet, so the
                    // first reply already has somewhere to go.
                    if (dataList[0] == '}')
                    {
                        dataList.RemoveRange(0, 1);
                        subState = 0;
                        proc = true;
                        stateSNDPKA.commad = CommandState.Commad.GETFIL;
                        state.commad = CommandState.Commad.NONE;
                        fileContent = new List<byte>();
                        dataSender.sendSNDPKA();
                        stateClass.actionPerformed();
                        filRecord.Clear();
                    }
                }
            }
            return proc;
        }

        /**************** GETLST ******************/

        private bool processGETLST()
        {
            // Same reply shape as GETFIL, but with four hex digits of entry count. For example,
            // "OK 0003}" sets numberOfFiles to 3, starts a fresh files list and requests the first
            // SNDPKA packet, whose entries are parsed by processFileData.
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 3)
                {
                    if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == ' ')
                    {
                        proc = true;
                        subState = 1;
                        dataList.RemoveRange(0, 3);
                        error = 0;

                    }
                    else if (dataList[0] == 'E' && dataList[1] == 'R' && dataList[2] == '}')
                    {
                        error = 1;
                        state.commad = CommandState.Commad.NONE;
                        proc = true;
                        dataList.RemoveRange(0, 3);
                        stateClass.setRespond(new CommandState(CommandState.Commad.GETLST), error);
                        try
                        {
                            if (actionPerformed != null)
                                actionPerformed(new CommandState(CommandState.Commad.GETLST), error);
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                                log.log("DP", 1, ex);
                        }
                    }
                }
            }
            else if (subState == 1)
            {
                if (dataList.Count >= 4)
                {
                    System.Text.StringBuilder recLen = new System.Text.StringBuilder();
                    for (int i = 0; i < 4; i++)
                        recLen.Append((char)dataList[i]);
                    // Four hex digits fit UInt16, so the count ranges from 0 to 65535.
                    numberOfFiles = UInt16.Parse(recLen.ToString(), System.Globalization.NumberStyles.HexNumber);
                    dataList.RemoveRange(0, 4);
                    proc = true;
                    subState = 2;
                }

            }
            else if (subState == 2)
            {
                if (dataList.Count >= 1)
                {
                    if (dataList[0] == '}')
                    {
                        dataList.RemoveRange(0, 1);
                        subState = 0;
                        proc = true;
                        stateSNDPKA.commad = CommandState.Commad.GETLST;
                        state.commad = CommandState.Commad.NONE;
                        // The list is recreated before the first packet is requested, so entries
                        // from an earlier listing are not mixed in.
                        files = new List<FileInf>();
                        dataSender.sendSNDPKA();
                        stateClass.actionPerformed();
                        filRecord.Clear();
                    }
                }
            }
            return proc;
        }

        /**************** GETLLT ******************/

        private bool processGETLLT()
        {
            // Same reply shape as GETLST. The difference is that stateSNDPKA is set to GETLLT, so
            // the packets go to processFileDataLong, which handles longer records and names cut
            // short by a line feed.
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 3)
                {
                    if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == ' ')
                    {
                        proc = true;
                        subState = 1;
                        dataList.RemoveRange(0, 3);
                        error = 0;

                    }
                    else if (dataList[0] == 'E' && dataList[1] == 'R' && dataList[2] == '}')
                    {
                        error = 1;
                        state.commad = CommandState.Commad.NONE;
                        proc = true;
                        dataList.RemoveRange(0, 3);
                        stateClass.setRespond(new CommandState(CommandState.Commad.GETLLT), error);
                        try
                        {
                            if (actionPerformed != null)
                                actionPerformed(new CommandState(CommandState.Commad.GETLLT), error);
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                                log.log("DP", 2, ex);
                        }
                    }
                }
            }
            else if (subState == 1)
            {
                if (dataList.Count >= 4)
                {
                    System.Text.StringBuilder recLen = new System.Text.StringBuilder();
                    for (int i = 0; i < 4; i++)
                        recLen.Append((char)dataList[i]);
                    // Parsed the same way as in processGETLST.
                    numberOfFiles = UInt16.Parse(recLen.ToString(), System.Globalization.NumberStyles.HexNumber);
                    dataList.RemoveRange(0, 4);
                    proc = true;
                    subState = 2;
                }

            }
            else if (subState == 2)
            {
                if (dataList.Count >= 1)
                {
                    if (dataList[0] == '}')
                    {
                        dataList.RemoveRange(0, 1);
                        subState = 0;
                        proc = true;
                        stateSNDPKA.commad = CommandState.Commad.GETLLT;
                        state.commad = CommandState.Commad.NONE;
                        files = new List<FileInf>();
                        dataSender.sendSNDPKA();
                        stateClass.actionPerformed();
                        filRecord.Clear();
                    }
                }
            }
            return proc;
        }

        private void fileDataDecode()
        {
        }

        /**************** SNDPKA <- GETFIL ******************/

        private bool processSNDPKA_GETFIL()
        {
            // Receives one packet of file data. The eight header bytes carry the id in bytes 0–1
            // and the hex length in bytes 3–6, and bytes 2 and 7 are consumed without being read.
            // For example, digits "02" and "0040" give pckId 2 and pckSize 64.
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 8)
                {
                    proc = true;
                    subState = 1;
                    System.Text.StringBuilder packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 2; i++)
                        packId.Append((char)dataList[i]);
                    pckId = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 4; i++)
                        packId.Append((char)dataList[i + 3]);
                    pckSize = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    dataList.RemoveRange(0, 8);
                    pckSizeIndex = 0;
                    // pusty pakiet
                    if (pckSize == 0)
                    {
                        subState = 2;
                    }
                }
            }
            else if (subState == 1)
            {
                // Takes no more than the bytes still owed for this packet. If 10 of 64 are
                // buffered, 10 are moved and pckSizeIndex becomes 10, and the next call continues
                // from there.
                int size = pckSize - pckSizeIndex;
                if (dataList.Count < size)
                    size = dataList.Count;
                filRecord.AddRange(dataList.GetRange(0, size));
                dataList.RemoveRange(0, size);
                pckSizeIndex += size;
                if (pckSizeIndex >= pckSize)
                {
                    subState = 2;
                    // The payload is appended to fileContent only once the whole packet has been
                    // collected.
                    processFileContent();
                }
                proc = true;
            }
            else if (subState == 2)
            {
                // Any bytes before the "}" terminator are discarded.
                while (dataList.Count > 0)
                {
                    if (dataList[0] == '}')
                    {
                        dataList.RemoveAt(0);
                        subState = 0; //Wracamy do procesowania pakietów znaków
                        // Packet id 1 marks the last packet: the download is disarmed and GETFIL
                        // is reported. Any other id requests the next packet. In both cases state
                        // returns to NONE, so the next packet header goes through processNONE and
                        // is routed back here by stateSNDPKA.
                        if (pckId == 1)
                        {
                            stateSNDPKA.commad = CommandState.Commad.NONE;
                            stateClass.setRespond(new CommandState(CommandState.Commad.GETFIL), error);
                            try
                            {
                                if (actionPerformed != null)
                                    actionPerformed(new CommandState(CommandState.Commad.GETFIL), error);
                            }
                            catch (Exception ex)
                            {
                                if (log != null)
                                    log.log("DP", 3, ex);
                            }
                        }
                        else
                        {
                            dataSender.sendSNDPKA();
                            stateClass.actionPerformed();
                        }
                        //Zwalniamy procesor stanu, aby odbierał dalej dane
                        state.commad = CommandState.Commad.NONE;
                        proc = true;
                        break;
                    }
                    dataList.RemoveAt(0);
                }
            }
            return proc;
        }

        /**************** SNDPKA <- UPLOAD ******************/

        private bool processSNDPKA_Other()
        {
            // Handles SNDPKA packets that arrive when no download is armed, for example after
            // prepareAbort. It uses the same header and terminator handling, but skips the payload
            // and sends neither notifications nor packet requests.
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 8)
                {
                    proc = true;
                    subState = 1;
                    System.Text.StringBuilder packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 2; i++)
                        packId.Append((char)dataList[i]);
                    pckId = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 4; i++)
                        packId.Append((char)dataList[i + 3]);
                    pckSize = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    dataList.RemoveRange(0, 8);
                    pckSizeIndex = 0;
                    // pusty pakiet
                    if (pckSize == 0)
                    {
                        subState = 2;
                    }
                }
            }
            else if (subState == 1)
            {
                int size = pckSize - pckSizeIndex;
                if (dataList.Count < size)
                    size = dataList.Count;
                // Payload is consumed without being stored.
                dataList.RemoveRange(0, size);
                pckSizeIndex += size;
                if (pckSizeIndex >= pckSize)
                {
                    subState = 2;
                }
                proc = true;
            }
            else if (subState == 2)
            {
                while (dataList.Count > 0)
                {
                    if (dataList[0] == '}')
                    {
                        dataList.RemoveAt(0);
                        subState = 0; //Wracamy do procesowania pakietów znaków
                        //Zwalniamy procesor stanu, aby odbierał dalej dane
                        state.commad = CommandState.Commad.NONE;
                        proc = true;
                        break;
                    }
                    dataList.RemoveAt(0);
                }
            }
            return proc;
        }
    
        /**************** SNDPKA <- GETLST ******************/

        private bool processSNDPKA_GETLST()
        {
            // Packet handler for GETLST listings. Payload accumulates in filRecord, and once a
            // packet is complete processFileData turns every whole record in it into FileInf
            // entries. A record cut off at the end of the packet stays in filRecord for the next
            // packet.
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 8)
                {
                    proc = true;
                    subState = 1;
                    System.Text.StringBuilder packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 2; i++)
                        packId.Append((char)dataList[i]);
                    pckId = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 4; i++)
                        packId.Append((char)dataList[i + 3]);
                    pckSize = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    dataList.RemoveRange(0, 8);
                    pckSizeIndex = 0;
                    // pusty pakiet
                    if (pckSize == 0)
                    {
                        subState = 2;
                    }
                }
            }
            else if (subState == 1)
            {
                int size = pckSize - pckSizeIndex;
                if (dataList.Count < size)
                    size = dataList.Count;
                filRecord.AddRange(dataList.GetRange(0, size));
                dataList.RemoveRange(0, size);
                pckSizeIndex += size;
                if (pckSizeIndex >= pckSize)
                {
                    subState = 2;
                    processFileData();
                }
                proc = true;
            }
            else if (subState == 2)
            {
                while (dataList.Count > 0)
                {
                    if (dataList[0] == '}')
                    {
                        dataList.RemoveAt(0);
                        subState = 0; //Wracamy do procesowania pakietów znaków
                        // Packet id 1 ends the listing and reports GETLST. Any other id requests
                        // another packet.
                        if (pckId == 1)
                        {
                            stateSNDPKA.commad = CommandState.Commad.NONE;
                            stateClass.setRespond(new CommandState(CommandState.Commad.GETLST), error);
                            try
                            {
                                if (actionPerformed != null)
                                    actionPerformed(new CommandState(CommandState.Commad.GETLST), error);
                            }
                            catch (Exception ex)
                            {
                                if (log != null)
                                    log.log("DP", 4, ex);
                            }
                        }
                        else
                        {
                            dataSender.sendSNDPKA();
                            stateClass.actionPerformed();
                        }
                        //Zwalniamy procesor stanu, aby odbierał dalej dane
                        state.commad = CommandState.Commad.NONE;
                        proc = true;
                        break;
                    }
                    dataList.RemoveAt(0);
                }
            }
            return proc;
        }


        /**************** SNDPKA <- GETLLT ******************/

        private bool processSNDPKA_GETLLT()
        {
            // Packet handler for GETLLT listings, parsed with processFileDataLong.
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 8)
                {
                    proc = true;
                    subState = 1;
                    System.Text.StringBuilder packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 2; i++)
                        packId.Append((char)dataList[i]);
                    pckId = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    packId = new System.Text.StringBuilder();
                    for (int i = 0; i < 4; i++)
                        packId.Append((char)dataList[i + 3]);
                    pckSize = int.Parse(packId.ToString(), System.Globalization.NumberStyles.HexNumber);
                    dataList.RemoveRange(0, 8);
                    pckSizeIndex = 0;
                    // pusty pakiet
                    if (pckSize == 0)
                    {
                        subState = 2;
                    }
                }
            }
            else if (subState == 1)
            {
                int size = pckSize - pckSizeIndex;
                if (dataList.Count < size)
                    size = dataList.Count;
                filRecord.AddRange(dataList.GetRange(0, size));
                dataList.RemoveRange(0, size);
                pckSizeIndex += size;
                if (pckSizeIndex >= pckSize)
                {
                    subState = 2;
                    // A parse failure throws away the buffered record bytes instead of letting the
                    // exception leave processData.
                    try
                    {
                        processFileDataLong();
                    }
                    catch(Exception)
                    {
                        filRecord.Clear();
                    }
                }
                proc = true;
            }
            else if (subState == 2)
            {
                while (dataList.Count > 0)
                {
                    if (dataList[0] == '}')
                    {
                        dataList.RemoveAt(0);
                        subState = 0; //Wracamy do procesowania pakietów znaków
                        if (pckId == 1)
                        {
                            stateSNDPKA.commad = CommandState.Commad.NONE;
                            // Reports with the current error value, which the OK header reply set
                            // to 0.
                            stateClass.setRespond(new CommandState(CommandState.Commad.GETLLT), error);
                            try
                            {
                                if (actionPerformed != null)
                                    actionPerformed(new CommandState(CommandState.Commad.GETLLT), error);
                            }
                            catch (Exception ex)
                            {
                                if (log != null)
                                    log.log("DP", 5, ex);
                            }
                        }
                        else
                        {
                            dataSender.sendSNDPKA();
                            stateClass.actionPerformed();
                        }
                        //Zwalniamy procesor stanu, aby odbierał dalej dane
                        state.commad = CommandState.Commad.NONE;
                        proc = true;
                        break;
                    }
                    dataList.RemoveAt(0);
                }
            }
            return proc;
        }


        /**************** Inne ******************/

        public void clearAfterTimeOut()
        {
            // Drops buffered bytes and every armed command. subState needs no reset here because
            // processNONE zeroes it when the next header is decoded.
            state.commad = CommandState.Commad.NONE;
            stateSNDPKA.commad = CommandState.Commad.NONE;
            stateSNDPKD.commad = CommandState.Commad.NONE;
            dataList.Clear();
        }

        public bool processData(byte[] data)
        {
            // New bytes are appended after any leftover partial field from the previous call.
            dataList.AddRange(data);
            stateClass.actionPerformed();
            bool fin = false;
            bool devExt = false;
            do
            {
                bool proc = false;
                if (state.commad == CommandState.Commad.NONE)
                {
                    // processNONE may have just decoded a header in this same pass. SNDPKD and
                    // DEVEXT are handled at once rather than in a later loop iteration.
                    proc = processNONE();
                    if (state.commad == CommandState.Commad.SNDPKD)
                    {
                        // An SNDPKD header only triggers sending the next upload chunk when a
                        // SETFIL upload is armed. Otherwise state simply returns to NONE.
                        if (stateSNDPKD.commad == CommandState.Commad.SETFIL)
                        {
                            proc = processSNDPKD_SETFIL();
                        }
                        else
                        {
                            state.commad = CommandState.Commad.NONE;
                        }
                    }
                    else if (state.commad == CommandState.Commad.CHNFIL)
                    {
                    }
                    else if (state.commad == CommandState.Commad.DEVEXT)
                    {
                        // DEVEXT carries no payload. It only sets the return value.
                        state.commad = CommandState.Commad.NONE;
                        devExt = true;
                    }
                }
                else if (state.commad == CommandState.Commad.GETLST)
                {
                    proc = processGETLST();
                }
                else if (state.commad == CommandState.Commad.GETLLT)
                {
                    proc = processGETLLT();
                }
                else if (state.commad == CommandState.Commad.GETFIL)
                {
                    proc = processGETFIL();
                }
                else if (state.commad == CommandState.Commad.SNDPKA)
                {
                    if (stateSNDPKA.commad == CommandState.Commad.GETLST)
                    {
                        proc = processSNDPKA_GETLST();
                    }
                    else if (stateSNDPKA.commad == CommandState.Commad.GETLLT)
                    {
                        proc = processSNDPKA_GETLLT();
                    }

                    else if (stateSNDPKA.commad == CommandState.Commad.GETFIL)
                    {
                        proc = processSNDPKA_GETFIL();
                    }
                    else
                    {
                        proc = processSNDPKA_Other();
                    }
                }
                else if (state.commad == CommandState.Commad.SETFIL)
                {
                    proc = processSETFIL();
                }
                else if (state.commad == CommandState.Commad.CHNFIL)
                {
                    proc = processCHNFIL();
                }
                else if (state.commad == CommandState.Commad.DELFIL)
                {
                    proc = processDELFIL();
                }
                else if (state.commad == CommandState.Commad.CHKSTT)
                {
                    proc = processCHKSTT();
                }
                else if (state.commad == CommandState.Commad.CHKSER)
                {
                    proc = processCHKSER();
                }
                else if (state.commad == CommandState.Commad.CLSSTT)
                {
                    proc = processCLSSTT();
                }
                // The loop stops when the buffer is empty or the handler could not advance, which
                // means it is waiting for more bytes. A handler that advances but leaves bytes
                // behind gets another turn, so one call can finish several replies.
                if (dataList.Count == 0)
                {
                    fin = true;
                }
                if (proc == false)
                {
                    fin = true;
                }
            } while (!fin);
            return devExt; //Oznaczenie konieczności opuszczenia stanu RX po zakończeniu procesowania DEVEXT
        }


        /**************** CHKSTT ******************/

        private bool processCHKSTT()
        {
            // Reply is exactly three bytes. Any other three bytes are still consumed but leave
            // error at its previous value. The response and event are skipped while stateClass
            // asks for state replies to be ignored.
            bool proc = false;
            if (dataList.Count >= 3)
            {
                state.commad = CommandState.Commad.NONE;
                proc = true;
                if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == '}')
                {
                    error = 0;
                }
                else if (dataList[0] == 'E' && dataList[1] == 'R' && dataList[2] == '}')
                {
                    error = 1;
                }
                dataList.RemoveRange(0, 3);
                if (stateClass.getIgnoreState() == false)
                {
                    stateClass.setRespond(new CommandState(CommandState.Commad.CHKSTT), error);
                    try
                    {
                        if (actionPerformed != null)
                            actionPerformed(new CommandState(CommandState.Commad.CHKSTT), error);
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                            log.log("DP", 7, ex);
                    }
                }
            }
            return proc;
        }

        /**************** CHKSER ******************/

        private bool processCHKSER()
        {
            // Reply is "ER}", or "OK " followed by six hex digits of version and one further byte
            // (seven consumed), then twelve raw serial bytes and "}".
            bool proc = false;
            if (subState == 0)
            {
                if (dataList.Count >= 3)
                {
                    if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == ' ')
                    {
                        error = 0;
                        proc = true;
                        subState = 1;
                        dataList.RemoveRange(0, 3);
                    }
                    else if (dataList[0] == 'E' && dataList[1] == 'R' && dataList[2] == '}')
                    {
                        error = 1;
                        proc = true;
                        dataList.RemoveRange(0, 3);
                        state.commad = CommandState.Commad.NONE;
                        stateClass.setRespond(new CommandState(CommandState.Commad.CHKSER), error);
                        try
                        {
                            if (actionPerformed != null)
                                actionPerformed(new CommandState(CommandState.Commad.CHKSER), error);
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                                log.log("DP", 8, ex);
                        }
                    }
                }
            }
            else if (subState == 1)
            {
                if (dataList.Count >= 7)
                {
                    // Each version part is two hex digits. For example, "010203" gives versions 1,
                    // 2 and 3.
                    System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
                    sb1.Append((char)dataList[0]);
                    sb1.Append((char)dataList[1]);
                    System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
                    sb2.Append((char)dataList[2]);
                    sb2.Append((char)dataList[3]);
                    System.Text.StringBuilder sb3 = new System.Text.StringBuilder();
                    sb3.Append((char)dataList[4]);
                    sb3.Append((char)dataList[5]);
                    int version1 = 0, version2 = 0, version3 = 0;
                    try
                    {
                        version1 = int.Parse(sb1.ToString(), System.Globalization.NumberStyles.HexNumber);
                        version2 = int.Parse(sb2.ToString(), System.Globalization.NumberStyles.HexNumber);
                        version3 = int.Parse(sb3.ToString(), System.Globalization.NumberStyles.HexNumber);
                    }
                    catch (Exception ex)
                    {
                        // If a later part fails to parse, earlier parts keep their values and the
                        // rest stay 0. For example, if the middle pair is invalid, the result is
                        // 1, 0, 0.
                        if (log != null)
                            log.log("DP", 9, ex);
                    }
                    deviceInfo = new DeviceInfo((byte)version1, (byte)version2, (byte)version3);
                    dataList.RemoveRange(0, 7);
                    proc = true;
                    subState = 2;
                }

            }
            else if (subState == 2)
            {
                if (dataList.Count >= 12)
                {
                    // Serial bytes are copied raw, not hex-decoded. They go into the deviceInfo
                    // just created in step 1.
                    byte[] serno = new byte[12];
                    for (int i = 0; i < 12; i++)
                    {
                        serno[i] = dataList[i];
                    }
                    deviceInfo.setSerial(serno);
                    dataList.RemoveRange(0, 12);
                    proc = true;
                    subState = 3;
                }

            }
            else if (subState == 3)
            {
                if (dataList.Count >= 1)
                {
                    if (dataList[0] == '}')
                    {
                        error = 0;
                        dataList.RemoveRange(0, 1);
                        subState = 0;
                        proc = true;
                        state.commad = CommandState.Commad.NONE;
                        stateClass.setRespond(new CommandState(CommandState.Commad.CHKSER), error);
                        try
                        {
                            if (actionPerformed != null)
                                actionPerformed(new CommandState(CommandState.Commad.CHKSER), error);
                        }
                        catch (Exception ex)
                        {
                            if (log != null)
                                log.log("DP", 10, ex);
                        }
                    }
                }
            }
            return proc;
        }


        /**************** CLSSTT ******************/

        private bool processCLSSTT()
        {
            // Same three-byte handling as CHKSTT, but the response is always reported.
            bool proc = false;
            if (dataList.Count >= 3)
            {
                state.commad = CommandState.Commad.NONE;
                proc = true;
                if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == '}')
                {
                    error = 0;
                }
                else if (dataList[0] == 'E' && dataList[1] == 'R' && dataList[2] == '}')
                {
                    error = 1;
                }
                dataList.RemoveRange(0, 3);
                stateClass.setRespond(new CommandState(CommandState.Commad.CLSSTT), error);
                try
                {
                    if (actionPerformed != null)
                        actionPerformed(new CommandState(CommandState.Commad.CLSSTT), error);
                }
                catch (Exception ex)
                {
                    if (log != null)
                        log.log("DP", 11, ex);
                }
            }
            return proc;
        }

        /**************** SNDPKD <- SETFIL ******************/

        private bool processSNDPKD_SETFIL()
        {
            // Runs once per SNDPKD header from the device. sendNXTPKD advances index past the
            // chunk it sends, and the index is stored back in fileToSend so the next request
            // continues from there. The method returns false, so processData ends its loop after
            // each chunk.
            bool proc = false;
            int index = fileToSend.Index;
            bool finish = false;
            dataSender.sendNXTPKD(fileToSend.getContent(), fileToSend.getSize(), ref index, PackedMaxSize, ref finish);
            stateClass.setUpload(index, fileToSend.getSize());
            stateClass.actionPerformed();
            fileToSend.Index = index;
            state.commad = CommandState.Commad.NONE;
            // finish from sendNXTPKD ends the upload: it is disarmed and SETFIL is reported with
            // the error from the accepted SETFIL reply.
            if (finish == true)
            {
                stateSNDPKD.commad = CommandState.Commad.NONE;
                stateClass.setRespond(new CommandState(CommandState.Commad.SETFIL), error);
                try
                {
                    if (actionPerformed != null)
                        actionPerformed(new CommandState(CommandState.Commad.SETFIL), error);
                }
                catch (Exception ex)
                {
                    if (log != null)
                        log.log("DP", 12, ex);
                }
            }
            return proc;
        }

        /**************** SETFIL ******************/

        private bool processSETFIL()
        {
            // Anything other than "OK}" counts as a refusal and is reported immediately. "OK}"
            // reports nothing yet: it arms the upload and resets progress to 0, and completion is
            // reported later by processSNDPKD_SETFIL.
            bool proc = false;
            if (dataList.Count >= 3)
            {
                state.commad = CommandState.Commad.NONE;
                proc = true;
                if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == '}')
                {
                    stateSNDPKD.commad = CommandState.Commad.SETFIL;
                    error = 0;
                    stateClass.setUpload(0, fileToSend.getSize());
                }
                else
                {
                    stateSNDPKD.commad = CommandState.Commad.NONE;
                    error = 1;
                    stateClass.setRespond(new CommandState(CommandState.Commad.SETFIL), error);
                    try
                    {
                        if (actionPerformed != null)
                            actionPerformed(new CommandState(CommandState.Commad.SETFIL), error);
                    }
                    catch (Exception ex)
                    {
                        if (log != null)
                            log.log("DP", 13, ex);
                    }
                }
                dataList.RemoveRange(0, 3);
            }
            return proc;
        }


        /**************** CHNFIL ******************/

        private bool processCHNFIL()
        {
            // Only "OK}" counts as success. Any other three bytes set error to 1 and are reported.
            bool proc = false;
            if (dataList.Count >= 3)
            {
                state.commad = CommandState.Commad.NONE;
                proc = true;
                if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == '}')
                {
                    error = 0;
                }
                else
                {
                    error = 1;
                }
                dataList.RemoveRange(0, 3);
                stateClass.setRespond(new CommandState(CommandState.Commad.CHNFIL), error);
                try
                {
                    if (actionPerformed != null)
                        actionPerformed(new CommandState(CommandState.Commad.CHNFIL), error);
                }
                catch (Exception ex)
                {
                    if (log != null)
                        log.log("DP", 14, ex);
                }
            }
            return proc;
        }

        private bool processDELFIL()
        {
            // Same three-byte success test and reporting as processCHNFIL.
            bool proc = false;
            if (dataList.Count >= 3)
            {
                state.commad = CommandState.Commad.NONE;
                proc = true;
                if (dataList[0] == 'O' && dataList[1] == 'K' && dataList[2] == '}')
                {
                    error = 0;
                }
                else
                {
                    error = 1;
                }
                dataList.RemoveRange(0, 3);
                stateClass.setRespond(new CommandState(CommandState.Commad.DELFIL), error);
                try
                {
                    if (actionPerformed != null)
                        actionPerformed(new CommandState(CommandState.Commad.DELFIL), error);
                }
                catch (Exception ex)
                {
                    if (log != null)
                        log.log("DP", 15, ex);
                }
            }
            return proc;
        }

        private byte toHex(byte b1, byte b2)
        {
            // Combines two ASCII hex digits into one byte, high nibble first. For example, '4' and
            // '1' give 0x41. A character outside 0-9, A-F and a-f counts as 0.
            int val = 0;
            if (b1 >= '0' && b1 <= '9')
                val = b1 - '0';  
            else if (b1 >= 'A' && b1 <= 'F')
                val = (b1 - 'A') + 10;
            else if (b1 >= 'a' && b1 <= 'f')
                val = (b1 - 'a') + 10;
            val <<= 4;
            int val2 = 0;
            if (b2 >= '0' && b2 <= '9')
                val2 = b2 - '0';
            else if (b2 >= 'A' && b2 <= 'F')
                val2 = (b2 - 'A') + 10;
            else if (b2 >= 'a' && b2 <= 'f')
                val2 = (b2 - 'a') + 10;
            val = val | val2;
            return (byte)(val);

        }

        /// <summary>
        /// Parser positions kept as fields so that a name split across SNDPKA packets can resume.
        /// processFileNameIndex and processFileName are shared by both listing parsers.
        /// </summary>
        int processFileDataState;
        int processFileDataLState;
        int processFileNameIndex;
        byte[] processFileName = new byte[1];

        private void processFileData()
        {
            // Loops over filRecord while it can advance. State 0 needs at least DH_Size bytes to
            // build an entry header through setFromByte. State 1 collects NameSize*2 hex
            // characters of name and decodes them into a FileInf that is added to files.
            bool end = false;
            do
            {
                bool proc = false;
                if (filRecord.Count > 0)
                {
                    if (processFileDataState == 0)
                    {
                        if (filRecord.Count >= FileInf.DH_Size)
                        {
                            file = new FileInf();
                            int removeCount = file.setFromByte(filRecord);
                            filRecord.RemoveRange(0, removeCount);
                            processFileDataState = 1;
                            proc = true;
                            processFileNameIndex = 0;
                            // The name arrives as two hex characters per byte. For example,
                            // NameSize 3 means six characters such as "414243", which decode to
                            // 0x41 0x42 0x43.
                            processFileName = new byte[file.NameSize * 2];
                        }
                    }
                    else if (processFileDataState == 1)
                    {
                        // Copies only the characters still missing. end2 becomes true once the
                        // remaining count fits in what is buffered, and a partial name resumes on
                        // the next packet.
                        int removeCount = processFileName.Length - processFileNameIndex;
                        bool end2 = false;
                        if (removeCount > filRecord.Count)
                        {
                            removeCount = filRecord.Count;
                        }
                        else
                            end2 = true;
                        for(int i=0;i< removeCount;i++)
                        {
                            processFileName[processFileNameIndex] = filRecord[i];
                            processFileNameIndex++;
                        }
                        filRecord.RemoveRange(0, removeCount);
                        if (end2 == true)
                        {
                            processFileDataState = 0;
                            byte[] nameConverted= new byte[file.NameSize];
                            int index = 0;
                            for(int i = 0; i < processFileName.Length; i += 2)
                            {
                                if (index < nameConverted.Length)
                                {
                                    nameConverted[index] = toHex(processFileName[i], processFileName[i + 1]);
                                    index++;
                                }
                            }
                            file.Name = nameConverted;
                            files.Add(file);
                            // An optional line feed followed by an optional "}" (0x7D) after each
                            // entry is skipped. Either may be absent.
                            if (filRecord.Count > 0)
                            {
                                if (filRecord[0] == 0x0A)
                                    filRecord.RemoveAt(0);
                            }
                            if (filRecord.Count > 0)
                            {
                                if (filRecord[0] == 0x7D)
                                    filRecord.RemoveAt(0);
                            }
                        }
                            // State 1 always reports progress. The loop ends once filRecord is
                            // empty, and state 0 ends it when too few bytes remain for a header.
                            proc = true;
                    }
                }
                else
                    end = true;
                if (proc == false)
                    end = true;
            } while (!end);
        }

        private void processFileDataLong()
        {
            // Like processFileData, but for records of DL_Size bytes read with setFromByteLong. A
            // line feed can end the name before NameSize*2 characters arrive.
            bool end = false;
            do
            {
                bool proc = false;
                if (filRecord.Count > 0)
                {
                    if (processFileDataLState == 0)
                    {
                        if (filRecord.Count >= FileInf.DL_Size)
                        {
                            file = new FileInf();
                            int removeCount = file.setFromByteLong(filRecord);
                            filRecord.RemoveRange(0, removeCount);
                            processFileDataLState = 1;
                            proc = true;
                            processFileNameIndex = 0;
                            processFileName = new byte[file.NameSize * 2];
                        }
                    }
                    else if (processFileDataLState == 1)
                    {
                        int removeCount = processFileName.Length - processFileNameIndex;
                        bool end2 = false;
                        if (removeCount > filRecord.Count)
                        {
                            removeCount = filRecord.Count;
                        }
                        else
                            end2 = true;
                        bool foundLineFeed = false;
                        int lineFeedIndex=0;
                        for (int i = 0; i < removeCount; i++)
                        {
                            // The line feed is not copied into the name. It and the bytes before
                            // it are removed together below.
                            if(filRecord[i]==0x0A)
                            {
                                foundLineFeed = true;
                                lineFeedIndex = i;
                                break;
                            }
                            processFileName[processFileNameIndex] = filRecord[i];
                            processFileNameIndex++;
                        }
                        if (foundLineFeed == false)
                            filRecord.RemoveRange(0, removeCount);
                        if (foundLineFeed == true)
                        {
                            filRecord.RemoveRange(0, lineFeedIndex+1);
                            processFileDataLState = 0;
                            List<byte> nameConverted = new List<byte>();
                            // Only complete hex pairs are decoded, and NameSize is rewritten to
                            // match. For example, "414\n" keeps the single byte 0x41 and sets
                            // NameSize to 1.
                            for (int i = 0; i < processFileNameIndex; i+=2)
                            {
                                if(i+1<processFileNameIndex)
                                {
                                    nameConverted.Add(toHex(processFileName[i], processFileName[i + 1]));
                                }
                            }
                            file.NameSize = (byte)nameConverted.Count;
                            file.Name = nameConverted.ToArray();
                            files.Add(file);
                            if (filRecord.Count > 0)
                            {
                                if (filRecord[0] == 0x7D)
                                    filRecord.RemoveAt(0);
                            }
                        }                        
                        else if (end2 == true)
                        {
                            // The full-length name arrived without a line feed, so it is decoded
                            // the same way as in processFileData.
                            processFileDataLState = 0;
                            byte[] nameConverted = new byte[file.NameSize];
                            int index = 0;
                            for (int i = 0; i < processFileName.Length; i += 2)
                            {
                                if (index < nameConverted.Length)
                                {
                                    nameConverted[index] = toHex(processFileName[i], processFileName[i + 1]);
                                    index++;
                                }
                            }
                            file.Name = nameConverted;
                            files.Add(file);
                            if (filRecord.Count > 0)
                            {
                                if (filRecord[0] == 0x0A)
                                    filRecord.RemoveAt(0);
                            }
                            if (filRecord.Count > 0)
                            {
                                if (filRecord[0] == 0x7D)
                                    filRecord.RemoveAt(0);
                            }
                        }
                        proc = true;
                    }
                }
                else
                    end = true;
                if (proc == false)
                    end = true;
            } while (!end);
        }

        private void processFileContent()
        {
            // Moves the whole collected packet payload into fileContent and reports bytes received
            // against fileSize. For example, after two 64-byte packets of a 300-byte file, this
            // reports 128 of 300.
            fileContent.AddRange(filRecord.ToArray());
            filRecord.Clear();
            stateClass.setDownload((UInt32)fileContent.Count, fileSize);
        }

        public void prepareAbort()
        {
            // Only disarms the pending download and upload. Unlike clearAfterTimeOut, it keeps
            // state and buffered bytes, so a packet already in progress finishes and later SNDPKA
            // packets go to processSNDPKA_Other.
            stateSNDPKA.commad = CommandState.Commad.NONE;
            stateSNDPKD.commad = CommandState.Commad.NONE;
        }
    }
}
