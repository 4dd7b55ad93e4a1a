/*
 * Turns parsed traffic into IolinkTransfer records. ParseIsdu pairs a request Isdu with the
 * response Isdu that follows it. It holds the pending transfer in _currentTransfer while in the
 * REQUESTED state and returns it only once the response has filled it in. ParseFrame does not use
 * that state: it maps each PAGE-channel frame directly to a one-byte direct-parameter transfer.
 */
using System;


namespace Ellenex.Iolink
{
    class IolinkTransferParser
    {
        /// <summary>
        /// The transfer built from the last request and completed by its response; null after an
        /// IDLE ISDU or a restart.
        /// </summary>
        private IolinkTransfer _currentTransfer;
        private enum parserState
        {
            IDLE,
            REQUESTED
        }
        /// <summary>
        /// IDLE waits for a request; REQUESTED waits for the matching response.
        /// </summary>
        private parserState _parserState;

        public IolinkTransferParser()
        {
            this.RestartParsing();
        }

        public void RestartParsing()
        {
            this._currentTransfer = null;
            this._parserState = parserState.IDLE;
        }

        /// <summary>
        /// The finished transfer is returned when a response completes a pending request, and null
        /// is returned for every other input, including null, busy ISDUs and responses with no
        /// pending request.
        /// </summary>
        public IolinkTransfer ParseIsdu(Isdu isdu)
        {
            Boolean isValid = false;
            if(isdu != null)
            {
                switch(_parserState)
                {
                    case parserState.IDLE:
                        isValid = false;
                        // Only IDLE and REQUEST have cases here, so a response or busy ISDU
                        // without a pending request is ignored.
                        switch(isdu.Type)
                        {
                            case Isdu.IsduType.IDLE:
                                _currentTransfer = null;
                                _parserState = parserState.IDLE;
                                break;
                            case Isdu.IsduType.REQUEST:
                                _currentTransfer = new IolinkTransfer();
                                // Start time, start frame and operate state come from the request,
                                // so the transfer is timed from its first frame.
                                _currentTransfer.Timestamp = isdu.StartFrame.RawFrame.Timestamp;
                                _currentTransfer.Channel = IolinkTransfer.ChannelType.ISDU;
                                _currentTransfer.OperateState = isdu.OperateState;
                                _currentTransfer.StartFrameId = isdu.StartFrameId;
                                _currentTransfer.StartFrame = isdu.StartFrame;
                                // The type combines the direction with whether a subindex was
                                // sent; without a subindex, Subindex is recorded as 0.
                                if(isdu.IsReadRequest)
                                {
                                    if(isdu.HasSubIndex)
                                        _currentTransfer.Type = IolinkTransfer.TransferType.READ_SUBINDEX;
                                    else
                                        _currentTransfer.Type = IolinkTransfer.TransferType.READ_INDEX;
                                }
                                else
                                {
                                    if (isdu.HasSubIndex)
                                        _currentTransfer.Type = IolinkTransfer.TransferType.WRITE_SUBINDEX;
                                    else
                                        _currentTransfer.Type = IolinkTransfer.TransferType.WRITE_INDEX;
                                }
                                _currentTransfer.Index = isdu.Index;
                                if(isdu.HasSubIndex)
                                    _currentTransfer.Subindex = isdu.Subindex;
                                else
                                    _currentTransfer.Subindex = 0;
                                // Write data is copied into a new array, so the transfer does not
                                // share the Isdu's buffer.
                                if(isdu.IsWriteRequest)
                                {
                                    _currentTransfer.Payload = new byte[isdu.PayloadLength];
                                    Array.Copy(isdu.PayloadData, _currentTransfer.Payload, isdu.PayloadLength);
                                    _currentTransfer.PayloadLength = isdu.PayloadLength;
                                }
                                _parserState = parserState.REQUESTED;
                                break;
                        }
                        break;

                    case parserState.REQUESTED:
                        // Busy ISDUs have no case here, so the pending request keeps waiting.
                        switch(isdu.Type)
                        {
                            // A new request or IDLE while waiting for a response drops the pending
                            // request without reporting it; a new request is then started as from
                            // IDLE.
                            case Isdu.IsduType.REQUEST:
                                _parserState = parserState.IDLE;
                                return ParseIsdu(isdu);
                            case Isdu.IsduType.IDLE:
                                _parserState = parserState.IDLE;
                                break;
                            case Isdu.IsduType.RESPONSE:
                                _currentTransfer.ChecksumCorrect = isdu.IsChecksumCorrect;
                                _currentTransfer.EndFrameId = isdu.EndFrameId;
                                // Only a positive read response replaces the payload; for writes,
                                // the request data stays as the transfer payload.
                                if (isdu.IService == Isdu.Iservice.READ_RESPONSE_POS)
                                {
                                    _currentTransfer.Payload = new byte[isdu.PayloadLength];
                                    Array.Copy(isdu.PayloadData, _currentTransfer.Payload, isdu.PayloadLength);
                                    _currentTransfer.PayloadLength = isdu.PayloadLength;
                                }
                                // Success is true only for the two positive responses; an error
                                // code is recorded separately whenever the ISDU has one.
                                if(isdu.IService == Isdu.Iservice.READ_RESPONSE_POS || isdu.IService == Isdu.Iservice.WRITE_RESPONSE_POS)
                                    _currentTransfer.Success = true;
                                else
                                    _currentTransfer.Success = false;
                                if(isdu.HasErrorCode)
                                {
                                    _currentTransfer.HasErrorCode = true;
                                    _currentTransfer.ErrorCode = isdu.ErrorCode;
                                }
                                else
                                {
                                    _currentTransfer.HasErrorCode = false;
                                    _currentTransfer.ErrorCode = 0;
                                }
                                isValid = true;
                                _parserState = parserState.IDLE;
                                break;
                        }
                        break;
                }
            }
            if (isValid)
                return _currentTransfer;
            else
                return null;
        }

        /// <summary>
        /// Returns null for a null frame or a frame not on the PAGE channel; each PAGE frame
        /// becomes a complete, successful transfer on its own, starting and ending on the same
        /// frame.
        /// </summary>
        public IolinkTransfer ParseFrame(Frame frame)
        {
            IolinkTransfer transfer = null;
            if(frame != null && frame.ComChannel == ComChannel.PAGE)
            {
                transfer = new IolinkTransfer();
                transfer.Timestamp = frame.RawFrame.Timestamp;
                transfer.Channel = IolinkTransfer.ChannelType.DIRECT_PARAMETER;
                transfer.OperateState = frame.OperateState;
                transfer.Success = true;
                transfer.StartFrameId = frame.Id;
                transfer.StartFrame = frame;
                transfer.EndFrameId = frame.Id;
                // Addresses 0x00 to 0x0F map to index 0 and higher ones to index 1, with the
                // address itself as the subindex; e.g. address 0x12 gives index 1, subindex 18.
                if(frame.Address <= 0x0F)
                    transfer.Index = 0;
                else
                    transfer.Index = 1;
                transfer.Subindex = frame.Address;
                // Access types other than read and write leave Type at its default.
                switch(frame.AccessType)
                {
                    case AccessType.ACCESS_READ:
                        transfer.Type = IolinkTransfer.TransferType.READ_SUBINDEX;
                        break;
                    case AccessType.ACCESS_WRITE:
                        transfer.Type = IolinkTransfer.TransferType.WRITE_SUBINDEX;
                        break;
                }
                // The transfer counts as checksum-correct only when both the master and the device
                // checksums are correct.
                if (frame.IsDeviceChecksumCorrect && frame.IsMasterChecksumCorrect)
                    transfer.ChecksumCorrect = true;
                else
                    transfer.ChecksumCorrect = false;
                // Only the first on-request byte is taken as the payload.
                transfer.Payload = new byte[1];
                Array.Copy(frame.OnRequestData, transfer.Payload, 1);
                transfer.PayloadLength = 1;
                transfer.IsWakeupAttempt = frame.IsWakeupAttempt;
                transfer.IsFallback = frame.IsFallbackCmd;
            }
            return transfer;
        }
    }
}
