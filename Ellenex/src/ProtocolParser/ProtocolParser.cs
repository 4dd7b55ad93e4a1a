/*
 * Turns a serial byte stream into framed payloads, one byte at a time. ParseByte passes each byte
 * to u32_Prot_ParseByte, a state machine that waits for STX, reads a sequence number, then
 * collects payload bytes until ETX. A byte after ESC is taken as literal data. Payload bytes go
 * into a buffer kept in s_ParseData, and ParseByte copies them into a new ProtocolRawMessage once
 * a frame ends. All state persists across calls, so a stream's bytes must be fed in order to the
 * same instance.
 */
using System;
using Ellenex.Iolink.Protocol;

namespace Ellenex.ProtocolParser
{
    public class ProtocolParser
    {
        /// <summary>
        /// Working state for the frame being read; the counters, checksums and flags are reset when
        /// STX arrives while idle.
        /// </summary>
        private class s_ParseData_t
        {
            public e_ParseState_t       e_ParseState;
            public byte                 u8_SeqNr;
            public byte                 u8_ChecksumCalculated;
            public byte                 u8_Checksum;
            /// <summary>
            /// Each data byte waits here until the next data byte arrives, which is how the final
            /// byte before ETX is left over as the checksum.
            /// </summary>
            public byte                 u8_PreviousByte;
            /// <summary>
            /// A byte is wide enough because a frame is cut off at PROTOCOL_MAX_PAYLOAD_LEN (201),
            /// below 255.
            /// </summary>
            public byte                 u8_PayloadLen;
            public UInt32               u32_PayloadBufferLen;
            public byte[]               pau8_PayloadBuffer;
            /// <summary>
            /// True until the first data byte is held, so the zeroed u8_PreviousByte is never
            /// stored as data.
            /// </summary>
            public bool                 b_FirstByte;
        }
        private s_ParseData_t s_ParseData;

        /// <summary>
        /// ASCII framing bytes; a byte following ESC counts as data even when it equals one of
        /// these.
        /// </summary>
        private byte u8_STX = 0x02;
        private byte u8_ETX = 0x03;
        private byte u8_ESC = 0x1B;

        /// <summary>
        /// A frame is dropped once 201 bytes are stored, so the state machine returns at most 200
        /// payload bytes.
        /// </summary>
        private int PROTOCOL_MAX_PAYLOAD_LEN = 201;

        private enum e_ParseState_t
        {
            e_PARSE_STATE_IDLE = 0,
            e_PARSE_STATE_SEQ_NR,
            e_PARSE_STATE_SEQ_NR_ESCAPE,
            e_PARSE_STATE_PAYLOAD,
            e_PARSE_STATE_PAYLOAD_ESCAPE,
        };

        public ProtocolParser()
        {
            s_ParseData = new s_ParseData_t();
            // One buffer is reused for every frame, so ParseByte must copy a payload out before
            // later bytes overwrite it.
            s_ParseData.pau8_PayloadBuffer = new byte[1048576];
            s_ParseData.u32_PayloadBufferLen = (UInt32)(s_ParseData.pau8_PayloadBuffer.Length);
        }

        public void RestartParsing()
        {
            // Only the state is reset: a partial frame is abandoned and nothing is collected until
            // the next STX.
            v_Prot_RestartParsing();
        }

        /// <summary>
        /// Feeds one byte into the frame state machine and returns a copy of the payload when that
        /// byte completes a frame, else null. A completed frame is also dropped (null) when its
        /// checksum does not match or its payload is empty or longer than the message buffer.
        /// </summary>
        public ProtocolRawMessage ParseByte(byte b)
        {
            // Zero means both "no frame finished" and "frame with empty payload", so an empty
            // frame also gives null.
            int payloadLen = (int)u32_Prot_ParseByte(b);
            ProtocolRawMessage rawMessage = null;
            if (payloadLen > 0)
            {
                ProtocolRawMessage message = new ProtocolRawMessage();
                // The message holds 195 bytes, so a valid frame of 196 to 200 payload bytes is
                // dropped here.
                if (payloadLen <= message.Payload.Length)
                {
                    Array.Copy(s_ParseData.pau8_PayloadBuffer, message.Payload, payloadLen);
                    message.PayloadLen = payloadLen;
                    rawMessage = message;
                }
            }
            return (rawMessage);
        }


        public void Init()
        {

        }

        private void v_Prot_RestartParsing()
        {
            s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_IDLE;
        }

        /// <summary>
        /// Returns the payload length when u8_Byte is the ETX of a frame whose checksum matches,
        /// and 0 for every other byte; the payload starts at index 0 of pau8_PayloadBuffer.
        /// </summary>
        private UInt32 u32_Prot_ParseByte(byte u8_Byte)
        {
            UInt32 u32_PayloadLen = 0;
            switch (s_ParseData.e_ParseState)
            {
                case e_ParseState_t.e_PARSE_STATE_IDLE:
                {
                    if (u8_Byte == u8_STX)
                    {
                        s_ParseData.u8_Checksum = 0;
                        s_ParseData.u8_ChecksumCalculated = 0;
                        s_ParseData.u8_SeqNr = 0;
                        s_ParseData.u8_PreviousByte = 0;
                        s_ParseData.b_FirstByte = true;
                        s_ParseData.u8_PayloadLen = 0;

                        s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_SEQ_NR;
                    }
                    break;
                }

                case e_ParseState_t.e_PARSE_STATE_SEQ_NR:
                {
                    if (u8_Byte == u8_ESC)
                    {
                        s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_SEQ_NR_ESCAPE;
                    }
                    else
                    {
                        // An unescaped STX or ETX in place of the sequence number aborts the
                        // frame; that STX is consumed, so a new frame needs another STX.
                        if ((u8_Byte == u8_ETX) || (u8_Byte == u8_STX))
                        {
                            s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_IDLE;
                        }
                        else
                        {
                            s_ParseData.u8_SeqNr = u8_Byte;
                            s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_PAYLOAD;
                        }
                    }

                    break;
                }

                case e_ParseState_t.e_PARSE_STATE_SEQ_NR_ESCAPE:
                {
                    // The escaped byte becomes the sequence number whatever its value.
                    s_ParseData.u8_SeqNr = u8_Byte;

                    s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_PAYLOAD;

                    break;
                }

                case e_ParseState_t.e_PARSE_STATE_PAYLOAD:
                {
                    if (u8_Byte == u8_ESC)
                    {
                        s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_PAYLOAD_ESCAPE;
                    }
                    else
                    {
                        // An unescaped STX mid-payload drops the frame without starting a new one.
                        if (u8_Byte == u8_STX)
                        {
                            s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_IDLE;
                        }
                        else
                        {
                            // The byte before ETX is the checksum, so it is kept aside rather than
                            // stored; a frame of STX, seq, A, B, C, ETX yields payload A, B and
                            // checksum C, and is only returned when C is the XOR of seq, A and B.
                            if (u8_Byte == u8_ETX)
                            {
                                // finished receiving payload
                                s_ParseData.u8_Checksum = s_ParseData.u8_PreviousByte;

                                s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_IDLE;
                                // Example: seq 0x05 with payload 0x10, 0x20 gives 0x10 ^ 0x20 =
                                // 0x30, then 0x30 ^ 0x05 = 0x35, which must equal the checksum
                                // byte; a mismatch leaves the result at 0.
                                if ((s_ParseData.u8_ChecksumCalculated ^ s_ParseData.u8_SeqNr) == s_ParseData.u8_Checksum)
                                {
                                    u32_PayloadLen = (UInt32)(s_ParseData.u8_PayloadLen);
                                }
                            }
                            else
                            {
                                // Stores the byte held from the previous call, not this one, and
                                // folds it into the running XOR.
                                if (!s_ParseData.b_FirstByte)
                                {
                                    s_ParseData.pau8_PayloadBuffer[s_ParseData.u8_PayloadLen] = s_ParseData.u8_PreviousByte;
                                    s_ParseData.u8_ChecksumCalculated ^= s_ParseData.u8_PreviousByte;
                                    s_ParseData.u8_PayloadLen++;
                                }
                                else
                                {
                                    s_ParseData.b_FirstByte = false;
                                }

                                // Reaching the limit drops the frame by going idle; its remaining
                                // bytes are ignored until an STX.
                                if ((s_ParseData.u8_PayloadLen >= PROTOCOL_MAX_PAYLOAD_LEN) ||
                                    (s_ParseData.u8_PayloadLen >= s_ParseData.u32_PayloadBufferLen))
                                {
                                    s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_IDLE;
                                }

                                s_ParseData.u8_PreviousByte = u8_Byte;
                            }
                        }
                    }

                    break;
                }

                case e_ParseState_t.e_PARSE_STATE_PAYLOAD_ESCAPE:
                {
                    // Follows the same path as unescaped data: the earlier held byte is stored,
                    // then the escaped byte becomes the held one, so an escaped byte can also
                    // serve as the checksum.
                    if (!s_ParseData.b_FirstByte)
                    {
                        s_ParseData.pau8_PayloadBuffer[s_ParseData.u8_PayloadLen] = s_ParseData.u8_PreviousByte;
                        s_ParseData.u8_ChecksumCalculated ^= s_ParseData.u8_PreviousByte;
                        s_ParseData.u8_PayloadLen++;
                    }
                    else
                    {
                        s_ParseData.b_FirstByte = false;
                    }

                    if ((s_ParseData.u8_PayloadLen >= PROTOCOL_MAX_PAYLOAD_LEN) ||
                        (s_ParseData.u8_PayloadLen >= s_ParseData.u32_PayloadBufferLen))
                    {
                        s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_IDLE;
                    }
                    else
                    {
                        s_ParseData.u8_PreviousByte = u8_Byte;
                        s_ParseData.e_ParseState = e_ParseState_t.e_PARSE_STATE_PAYLOAD;
                    }

                    break;
                }
            }

            return (u32_PayloadLen);
        }
    }
}
