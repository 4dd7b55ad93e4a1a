/*
 * Reassembles ISDU messages byte by byte from the on-request data of successive frames. It uses a
 * state machine whose state, buffers and pointers persist between calls to parseFrame, so one ISDU
 * may span several frames. The first byte gives an I-Service and a length. Later states take the
 * extended length, index, subindex, error code, payload and checksum in the order that service
 * implies, and the checksum byte finishes the ISDU. parseFrame returns the Isdu only for the frame
 * in which it finishes or an idle or busy byte arrives, and null otherwise.
 */
using System;
using System.Linq;

namespace Ellenex.Iolink
{
    public class IolinkIsduParser
    {
        /// <summary>
        /// There is one state per field of the ISDU layout; in IDLE the next byte is read as an
        /// I-Service byte that starts a new ISDU.
        /// </summary>
        private enum parserState
        {
            IDLE,
            ISERVICE,
            EXT_LEN,
            INDEX_FIRST_BYTE,
            INDEX_SECOND_BYTE,
            SUBINDEX,
            DATA,
            CHKPDU,
            ERROR_CODE_FIRST_BYTE,
            ERROR_CODE_SECOND_BYTE,
            WAIT_FOR_END_OF_FRAME
        }

        private parserState state;
        /// <summary>
        /// Index of the next byte to store in PayloadData; in DATA it also tells how many payload
        /// bytes came before the current one.
        /// </summary>
        private int payloadDataPtr;
        /// <summary>
        /// Index of the next free slot in RawData, which keeps every byte of the ISDU in arrival
        /// order so the checksum can be computed over it.
        /// </summary>
        private int rawDataPtr;
        /// <summary>
        /// Count of non-payload bytes: starts at 2 for the I-Service and checksum bytes and grows
        /// by one for each extended length, index, subindex or error code byte, so IsduLength minus
        /// it is the payload size.
        /// </summary>
        private int overheadLen;
        /// <summary>
        /// A new instance is created at each ISDU start, so an Isdu already returned to the caller
        /// is not written to again.
        /// </summary>
        private Isdu currentIsdu;

        public IolinkIsduParser()
        {
            this.RestartParsing();
        }

        /// <summary>
        /// Puts the parser back to waiting for an I-Service byte and drops any partly assembled
        /// ISDU; the constructor calls it to set the initial state.
        /// </summary>
        public void RestartParsing()
        {
            this.state = parserState.IDLE;
            this.payloadDataPtr = 0;
            this.rawDataPtr = 0;
            this.overheadLen = 0;
            currentIsdu = null;
        }

        /// <summary>
        /// Every on-request byte of the frame goes through the state machine, and an ISDU finished
        /// within this frame is returned stamped with this frame's Id as EndFrameId. Frames that
        /// are not ISDU transfers leave the state untouched, so an ISDU split across frames resumes
        /// with the next ISDU frame.
        /// </summary>
        public Isdu parseFrame(Frame frame)
        {
            Boolean isValid = false;
            for (int i = 0; i < frame.OnRequestDataLen; i++)
            {
                byte b = frame.OnRequestData[i];
                bool isFirst, isLast;

                // isFirst and isLast tie ISDU boundaries to frame boundaries: the start-of-frame
                // reset and the return to IDLE both depend on them.
                if (i == 0)
                    isFirst = true;
                else
                    isFirst = false;

                if (i == frame.OnRequestDataLen - 1)
                    isLast = true;
                else
                    isLast = false;

                if (frame.IsIsduTransfer)
                {
                    // The first byte of a frame with Address 0x10 always restarts at IDLE,
                    // abandoning any partial ISDU and reading that byte as an I-Service byte.
                    if (frame.Address == 0x10)
                        if (isFirst)
                            state = parserState.IDLE;
                    switch (state)
                    {


                        case parserState.IDLE:
                            {
                                currentIsdu = new Isdu();
                                currentIsdu.StartFrameId = frame.Id;
                                currentIsdu.StartFrame = frame;
                                payloadDataPtr = 0;
                                rawDataPtr = 0;
                                // The I-Service byte and the closing checksum byte.
                                overheadLen = 2;

                                currentIsdu.RawData[rawDataPtr++] = b;

                                currentIsdu.OperateState = frame.OperateState;

                                // A byte of 0 or 1 is a complete one-byte ISDU and is reported at
                                // once; any remaining bytes of the frame are skipped.
                                if (b == 0)
                                {
                                    currentIsdu.Type = Isdu.IsduType.IDLE;
                                    currentIsdu.IService = Isdu.Iservice.NO_SERVICE;
                                    isValid = true;
                                    if (isLast)
                                        state = parserState.IDLE;
                                    else
                                        state = parserState.WAIT_FOR_END_OF_FRAME;
                                }
                                else if (b == 1)
                                {
                                    currentIsdu.Type = Isdu.IsduType.BUSY;
                                    currentIsdu.IService = Isdu.Iservice.NO_SERVICE;

                                    isValid = true;
                                    if (isLast)
                                        state = parserState.IDLE;
                                    else
                                        state = parserState.WAIT_FOR_END_OF_FRAME;
                                }
                                else
                                {
                                    // The high nibble gives the service value and the low nibble
                                    // the length; e.g. 0x53 gives service value 5 and length 3. A
                                    // length nibble of 1 means the real length follows in the next
                                    // byte.
                                    UInt16 length = (UInt16)(b & 0x000F);
                                    currentIsdu.IService = Isdu.GetIServiceFromValue(b >> 4);
                                    currentIsdu.Type = Isdu.GetIsduType(currentIsdu.IService);
                                    if (length == 1)
                                    {
                                        state = parserState.EXT_LEN;
                                    }
                                    else
                                    {
                                        currentIsdu.IsduLength = length;

                                        // These response services carry no index, so they go
                                        // straight to their first field: data for a positive read,
                                        // a two-byte error code for negative ones, the checksum
                                        // for a positive write. All other services continue with
                                        // the index.
                                        switch (currentIsdu.IService)
                                        {
                                            case Isdu.Iservice.WRITE_RESPONSE_POS:
                                                state = parserState.CHKPDU;
                                                break;
                                            case Isdu.Iservice.WRITE_RESPONSE_NEG:
                                                state = parserState.ERROR_CODE_FIRST_BYTE;
                                                break;
                                            case Isdu.Iservice.READ_RESPONSE_POS:
                                                state = parserState.DATA;
                                                break;
                                            case Isdu.Iservice.READ_RESPONSE_NEG:
                                                state = parserState.ERROR_CODE_FIRST_BYTE;
                                                break;
                                            default:
                                                state = parserState.INDEX_FIRST_BYTE;
                                                break;
                                        }
                                    }
                                }
                                break;
                            }

                        case parserState.ERROR_CODE_FIRST_BYTE:
                            currentIsdu.ErrorCode = b;
                            currentIsdu.RawData[rawDataPtr++] = b;
                            overheadLen++;
                            state = parserState.ERROR_CODE_SECOND_BYTE;
                            break;

                        case parserState.ERROR_CODE_SECOND_BYTE:
                            // The error code is big-endian, first byte high: 0x80 then 0x11 gives
                            // 0x8011.
                            currentIsdu.ErrorCode <<= 8;
                            currentIsdu.ErrorCode += b;
                            currentIsdu.RawData[rawDataPtr++] = b;
                            overheadLen++;
                            state = parserState.CHKPDU;
                            break;


                        case parserState.EXT_LEN:
                            // The extended length byte replaces the nibble length and counts as
                            // overhead.
                            currentIsdu.IsduLength = b;
                            currentIsdu.RawData[rawDataPtr++] = b;
                            overheadLen++;
                            switch (currentIsdu.IService)
                            {

                                case Isdu.Iservice.READ_RESPONSE_POS:
                                    state = parserState.DATA;
                                    break;
                                default:
                                    state = parserState.INDEX_FIRST_BYTE;
                                    break;
                            }
                            break;
                        case parserState.INDEX_FIRST_BYTE:
                            currentIsdu.RawData[rawDataPtr++] = b;
                            overheadLen++;
                            // Eight-bit-index services take this byte as the whole index; the
                            // 16-bit ones take it as the high byte and read the low byte next.
                            switch (currentIsdu.IService)
                            {
                                case Isdu.Iservice.READ_REQUEST_INDEX8:
                                    currentIsdu.Index = b;
                                    state = parserState.CHKPDU;
                                    break;
                                case Isdu.Iservice.WRITE_REQUEST_INDEX8:
                                    currentIsdu.Index = b;
                                    state = parserState.DATA;
                                    break;
                                case Isdu.Iservice.READ_REQUEST_INDEX8_SUBINDEX:
                                case Isdu.Iservice.WRITE_REQUEST_INDEX8_SUBINDEX:

                                    currentIsdu.Index = b;
                                    state = parserState.SUBINDEX;
                                    break;
                                case Isdu.Iservice.READ_REQUEST_INDEX16_SUBINDEX:
                                case Isdu.Iservice.WRITE_REQUEST_INDEX16_SUBINDEX:
                                    currentIsdu.Index = b;
                                    state = parserState.INDEX_SECOND_BYTE;
                                    break;
                            }

                            break;

                        case parserState.INDEX_SECOND_BYTE:
                            currentIsdu.RawData[rawDataPtr++] = b;
                            overheadLen++;
                            // 0x01 followed by 0x02 gives index 0x0102, which is 258.
                            currentIsdu.Index <<= 8;
                            currentIsdu.Index += b;

                            state = parserState.SUBINDEX;
                            break;

                        case parserState.SUBINDEX:
                            currentIsdu.RawData[rawDataPtr++] = b;
                            overheadLen++;
                            currentIsdu.Subindex = b;

                            // Read requests end after the subindex; write requests go on to their
                            // data.
                            switch (currentIsdu.IService)
                            {

                                case Isdu.Iservice.READ_REQUEST_INDEX8_SUBINDEX:
                                case Isdu.Iservice.READ_REQUEST_INDEX16_SUBINDEX:
                                    state = parserState.CHKPDU;
                                    break;
                                default:
                                    state = parserState.DATA;
                                    break;
                            }
                            break;

                        case parserState.DATA:
                            // If either buffer is full, the ISDU is abandoned without a result and
                            // the parser returns to IDLE.
                            if (rawDataPtr < currentIsdu.RawData.Length && payloadDataPtr < currentIsdu.PayloadData.Length)
                            {
                                currentIsdu.RawData[rawDataPtr] = b;
                                currentIsdu.PayloadData[payloadDataPtr] = b;
                                // The payload size is IsduLength minus overheadLen, and this tests
                                // whether the current byte is the last one. E.g. an 8-bit-index
                                // write with IsduLength 5 has overheadLen 3 and two data bytes: at
                                // payloadDataPtr 0 the bound is 1, so it advances; at 1 it records
                                // PayloadLength 2 and moves to CHKPDU.
                                if (payloadDataPtr >= (currentIsdu.IsduLength - overheadLen - 1))
                                {
                                    rawDataPtr++;
                                    currentIsdu.PayloadLength = payloadDataPtr + 1;
                                    state = parserState.CHKPDU;
                                }
                                else
                                {
                                    rawDataPtr++;
                                    payloadDataPtr++;
                                }
                            }
                            else
                            {
                                state = parserState.IDLE;
                            }
                            break;
                        case parserState.CHKPDU:
                            if (rawDataPtr < currentIsdu.RawData.Length)
                            {
                                currentIsdu.RawData[rawDataPtr++] = b;
                                currentIsdu.Chkpdu = b;
                                // Both the received and the computed checksum are stored, and the
                                // ISDU is reported as valid whether or not they match.
                                currentIsdu.ChkpduCalculated = calcChecksum(currentIsdu.RawData, currentIsdu.IsduLength);
                                isValid = true;
                                if (isLast)
                                    state = parserState.IDLE;
                                else
                                    state = parserState.WAIT_FOR_END_OF_FRAME;
                            }
                            else
                            {
                                state = parserState.IDLE;
                            }
                            break;
                        // Bytes after a finished ISDU are skipped until the frame ends, so the
                        // next ISDU starts with the first byte of a later frame.
                        case parserState.WAIT_FOR_END_OF_FRAME:
                            if(isLast)
                                state = parserState.IDLE;
                            break;
                    }
                }
            }
            // isValid is set only by an idle or busy byte or by the checksum byte, so a frame
            // ending mid-ISDU returns null while the partial state is kept.
            if (isValid)
            {
                currentIsdu.EndFrameId = frame.Id;
                return currentIsdu;
            }
            else
                return null;
        }

        /// <summary>
        /// XORs bytes 0 to len-2, leaving out the checksum byte at len-1, and returns 0 when len is
        /// not between 1 and the array length; e.g. len 3 over 0x53, 0x10, x gives 0x43.
        /// </summary>
        private byte calcChecksum(byte[] bytes, int len)
        {
            byte chksum = 0;
            if (len > 0 && len <= bytes.Length)
            {
                for (int i = 0; i < (len-1); i++)
                {
                    chksum ^= bytes[i];
                }
            }
            return chksum;
        }
    }
}
