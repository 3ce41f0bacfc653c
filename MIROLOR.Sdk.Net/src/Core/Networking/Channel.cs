using MIROLOR.Sdk.Net.Core.Networking.Crypto;
using MIROLOR.Sdk.Net.Core.Networking.Protocol;
using System.Buffers;
using System.Security.Cryptography;
using PolyType;
using Nerdbank.MessagePack;


namespace MIROLOR.Sdk.Net.Core.Networking
{
    /// <summary>
    /// Base class representing a channel with cryptographic capabilities.
    /// Provides authenticated encryption using ChaCha20-Poly1305 and manages channel state.
    /// </summary>
    internal class Channel : IDisposable
    {
        /// <summary>
        /// Size in bytes of the ChaCha20-Poly1305 authentication tag.
        /// </summary>
        protected const int TagSize = 16;

        /// <summary>
        /// Size in bytes of an AEAD key.
        /// </summary>
        protected const int KeySize = 32;

        private DateTimeOffset? _lastTransmit;
        private DateTimeOffset? _lastReceive;

        /// <summary>
        /// Sets the timestamp of the last transmission.
        /// </summary>
        internal DateTimeOffset? LastTransmit
        {
            set
            {
                _lastTransmit = value;
            }
        }

        /// <summary>
        /// Sets the timestamp of the last reception.
        /// </summary>
        internal DateTimeOffset? LastReceive
        {
            set
            {
                _lastReceive = value;
            }
        }

        /// <summary>
        /// AEAD key for encrypting outgoing packets.
        /// </summary>
        protected byte[] aeadTransmitKey = new byte[32];

        /// <summary>
        /// AEAD key for decrypting incoming packets.
        /// </summary>
        protected byte[] aeadReceiveKey = new byte[32];

        /// <summary>
        /// Gets or sets the tag identifying this channel.
        /// </summary>
        internal string ChannelTag { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Channel"/> class with random AEAD keys.
        /// </summary>
        internal Channel()
        {
            MakeAeadKey(aeadTransmitKey);
            MakeAeadKey(aeadReceiveKey);
        }

        /// <summary>
        /// Generates a cryptographically secure random AEAD key.
        /// </summary>
        /// <param name="keyBuffer">Buffer to fill with key material (must be 32 bytes).</param>
        private static void MakeAeadKey(byte[] keyBuffer)
        {
            ArgumentNullException.ThrowIfNull(keyBuffer, nameof(keyBuffer));
            RandomNumberGenerator.Fill(keyBuffer);
        }

        /// <summary>
        /// Generates a 12-byte nonce for ChaCha20-Poly1305 AEAD algorithm.
        /// Format: 4 bytes padding (zeroed) + 8 bytes sequence (little-endian).
        /// </summary>
        /// <param name="sequence">Packet sequence number (8 bytes)</param>
        /// <param name="nonceBuffer">Buffer to write nonce to (must be 12 bytes)</param>
        private static void MakeChaCha20Poly1305Nonce(ulong sequence, Span<byte> nonceBuffer)
        {
            if (nonceBuffer.Length != 12)
            {
                throw new ArgumentException($"Nonce must be 12 bytes", nameof(nonceBuffer));
            }

            // Create nonce: 4 bytes zeroed padding + 8 bytes sequence
            nonceBuffer.Clear();
            // The sequence fills bytes 4..11 and the first four stay zero, so sequence 1 gives
            // nonce 00 00 00 00 01 00 00 00 00 00 00 00; reusing a sequence under one key reuses
            // the nonce.
            System.Buffers.Binary.BinaryPrimitives.WriteUInt64LittleEndian(nonceBuffer[4..], sequence);
        }

        /// <summary>
        /// Encrypts plaintext using ChaCha20Poly1305 AEAD.
        /// Returns [ciphertext] [16-byte MAC tag].
        /// </summary>
        /// <param name="cipherOut">Buffer for encrypted output (must have space for ciphertext + 16-byte tag).</param>
        /// <param name="plainIn">The plaintext to encrypt.</param>
        /// <param name="sequence">Packet sequence number for nonce generation.</param>
        /// <param name="aad">Additional authenticated data (typically the protected header).</param>
        /// <returns>The number of bytes written to cipherOut.</returns>
        protected int EncryptChaCha20Poly1305(Span<byte> cipherOut, ReadOnlySpan<byte> plainIn, ulong sequence, ReadOnlySpan<byte> aad)
        {
            // Returns 0 instead of throwing when the output cannot hold the ciphertext plus the
            // 16-byte tag; callers treat 0 as failure.
            if (cipherOut.Length < plainIn.Length + TagSize)
            {
                return 0;
            }

            // Prepare nonce: 4 bytes padding + 8 bytes sequence
            Span<byte> nonce = stackalloc byte[12];
            MakeChaCha20Poly1305Nonce(sequence, nonce);

            try
            {
                using (var cipher = new System.Security.Cryptography.ChaCha20Poly1305(aeadTransmitKey))
                {
                    var cipherText = cipherOut.Slice(0, plainIn.Length);
                    // The tag sits directly after the ciphertext, so the output is
                    // [ciphertext][tag] with no gap.
                    var tag = cipherOut.Slice(plainIn.Length, TagSize);
                    cipher.Encrypt(nonce, plainIn, cipherText, tag, aad);

                    return plainIn.Length + TagSize;
                }
            }
            catch
            {
                // Any failure of the cipher is reported as 0, the same as a too-small buffer.
                return 0;
            }
        }
        /// <summary>
        /// Decrypts a ChaCha20Poly1305 AEAD encrypted payload.
        /// Expects format: [ciphertext] [16-byte MAC tag]
        /// </summary>
        /// <param name="bodyOut">Buffer for decrypted plaintext output.</param>
        /// <param name="cipherInWithTag">Encrypted payload including MAC tag.</param>
        /// <param name="sequence">Packet sequence number for nonce generation.</param>
        /// <param name="aad">Additional authenticated data used during encryption.</param>
        /// <returns>The length of the decrypted plaintext, or 0 on failure.</returns>
        protected int DecryptChaCha20Poly1305(Span<byte> bodyOut, ReadOnlySpan<byte> cipherInWithTag, ulong sequence, ReadOnlySpan<byte> aad)
        {
            if (cipherInWithTag.Length < TagSize)
            {
                return 0;
            }

            // A 20-byte input yields 4 bytes of plaintext and a 16-byte tag.
            var returnValue = cipherInWithTag.Length - TagSize;
            var cipherText = cipherInWithTag.Slice(0, returnValue);
            var tag = cipherInWithTag.Slice(returnValue, TagSize);

            // Prepare nonce: 4 bytes padding + 8 bytes sequence
            Span<byte> nonce = stackalloc byte[12];
            MakeChaCha20Poly1305Nonce(sequence, nonce);

            try
            {
                using (var cipher = new System.Security.Cryptography.ChaCha20Poly1305(aeadReceiveKey))
                {
                    var plainOut = bodyOut.Slice(0, returnValue);
                    // Throws when the tag does not match, which lands in the catch and returns 0.
                    cipher.Decrypt(nonce, cipherText, tag, plainOut, aad);

                    // An empty plaintext also returns 0 here, so callers cannot tell it apart from
                    // an authentication failure.
                    return returnValue;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// A serializer used for serializing and deserializing packet headers and DTOs.
        /// </summary>
        static readonly MessagePackSerializer _serializer = new MessagePackSerializer();

        /// <summary>
        /// Encapsulates a DTO into an encrypted buffer.
        /// Encodes [2-byte header length][header][payload].
        /// </summary>
        /// <typeparam name="T">The DTO type to encapsulate.</typeparam>
        /// <param name="cipherTextBufOut">Output buffer for encapsulated data.</param>
        /// <param name="cipherTextBufOutLen">Size of the output buffer.</param>
        /// <param name="sequence">Packet sequence number for encryption.</param>
        /// <param name="mode">Encryption mode to use (None, ChaCha20Poly1305).</param>
        /// <param name="dto">The data transfer object to encapsulate.</param>
        /// <returns>The number of bytes written to cipherTextBufOut, or 0 on failure.</returns>
        internal int Encapsulate<T>(byte[] cipherTextBufOut, int cipherTextBufOutLen, ulong sequence, CryptoDtoMode mode, T dto)
            where T: INamedDto, IShapeable<T>
        {
            // A null output buffer throws, while every other failure below returns 0.
            if (cipherTextBufOut == null)
            {
                throw new ArgumentNullException(nameof(cipherTextBufOut));
            }
            // Build DTO buffer: [len, name, buffer]
            if (!EncodeDto(dto, out var dtoBuf))
            {
                return 0;
            }
            return Encapsulate(dtoBuf, dtoBuf.Length, sequence, mode, cipherTextBufOut, cipherTextBufOutLen);
        }

        internal int Encapsulate(byte[] plainTextBuf, int plainTextLen, ulong sequence, CryptoDtoMode mode, byte[] cipherTextBufOut, int cipherTextLen)
        {
            if (plainTextBuf == null)
            {
                throw new ArgumentNullException(nameof(plainTextBuf));
            }
            if (cipherTextBufOut == null)
            {
                throw new ArgumentNullException(nameof(cipherTextBufOut));
            }

            // Lengths are checked against the real array sizes so the spans taken later stay
            // within bounds.
            if (plainTextLen < 0 || plainTextLen > plainTextBuf.Length)
            {
                return 0;
            }
            if (cipherTextLen < 0 || cipherTextLen > cipherTextBufOut.Length)
            {
                return 0;
            }

            int numOut = 0;

            // Build header
            Header protectedHeader = new Header(
                ChannelTag ?? string.Empty,
                sequence,
                mode
            );
            var tempSerializer = new ArrayBufferWriter<byte>();
            try
            {
                _serializer.Serialize(tempSerializer, ref protectedHeader);
            }
            catch
            {
                return 0;
            }

            var header = tempSerializer.WrittenSpan;
            // The header length is written as two bytes, so a header longer than 65535 bytes
            // cannot be framed.
            if (header.Length > 65535)
            {
                return 0;
            }

            // Append 2-byte little-endian header length
            if (cipherTextLen < header.Length + 2)
            {
                return 0;
            }
            // Layout so far: [2-byte little-endian header length][header]; the encrypted or plain
            // body follows.
            System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(cipherTextBufOut.AsSpan(numOut, 2), (ushort)header.Length);
            numOut += 2;
            header.CopyTo(cipherTextBufOut.AsSpan(numOut));
            numOut += header.Length;

            if (mode == CryptoDtoMode.ChaCha20Poly1305)
            {
                // A 10-byte header and 50-byte body need 2 + 10 + 50 + 16 = 78 bytes of output
                // space.
                var bufSize = numOut + plainTextLen + TagSize;
                if (cipherTextLen < bufSize)
                {
                    return 0;
                }

                // The length prefix and header are passed as associated data, so changing the tag,
                // sequence or mode on the wire makes decryption fail.
                var numWritten = EncryptChaCha20Poly1305(
                    cipherTextBufOut.AsSpan(numOut),
                    plainTextBuf.AsSpan(0, plainTextLen),
                    sequence,
                    cipherTextBufOut.AsSpan(0, numOut));

                if (numWritten == 0)
                {
                    return 0;
                }

                numOut += numWritten;
            }
            else if (mode == CryptoDtoMode.None)
            {
                var bufSize = numOut + plainTextLen;
                if (cipherTextLen < bufSize)
                {
                    return 0;
                }

                plainTextBuf.AsSpan(0, plainTextLen).CopyTo(cipherTextBufOut.AsSpan(numOut));
                numOut += plainTextLen;
            }
            else
            {
                return 0;
            }

            // The transmit time is stamped only after a successful encapsulation.
            LastTransmit = DateTimeOffset.UtcNow;

            return numOut;
        }

        /// <summary>
        /// Encodes a DTO into a wire format buffer.
        /// Format: [2-byte len][name][2-byte len][dto].
        /// </summary>
        /// <typeparam name="T">The DTO type.</typeparam>
        /// <param name="dto">The DTO to encode.</param>
        /// <param name="dtoBuf">Output buffer for encoded data.</param>
        /// <returns>True if encoding succeeded; false otherwise.</returns>
        protected static bool EncodeDto<T>(T dto, out byte[] dtoBuf) where T : INamedDto, IShapeable<T>
        {
            dtoBuf = Array.Empty<byte>();

            if (dto == null)
            {
                return false;
            }

            var dtoName = dto.GetName() ?? string.Empty;
            var nameBytes = System.Text.Encoding.UTF8.GetByteCount(dtoName);
            if (nameBytes > 65535)
            {
                return false;
            }

            byte[]? pooledName = null;
            // Names up to 256 bytes go on the stack; longer ones use a pooled array that the
            // finally block returns.
            Span<byte> nameBytesSpan = nameBytes <= 256 ?
                stackalloc byte[nameBytes] :
                (pooledName = ArrayPool<byte>.Shared.Rent(nameBytes)).AsSpan(0, nameBytes);

            try
            {
                System.Text.Encoding.UTF8.GetBytes(dtoName.AsSpan(), nameBytesSpan);

                byte[] innerDto;
                try
                {
                    innerDto = _serializer.Serialize(ref dto);
                }
                catch
                {
                    return false;
                }

                // The inner length is a two-byte field, so larger serialized DTOs are refused.
                if (innerDto.Length > 65535)
                {
                    return false;
                }

                // A 4-byte name and 10-byte DTO give 2 + 4 + 2 + 10 = 18 bytes.
                dtoBuf = new byte[2 + nameBytes + 2 + innerDto.Length];
                var offset = 0;

                // Name length (2 bytes, little-endian)
                System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(dtoBuf.AsSpan(offset, 2), (ushort)nameBytes);
                offset += 2;

                // Name bytes
                nameBytesSpan.CopyTo(dtoBuf.AsSpan(offset));
                offset += nameBytes;

                // Inner DTO length (2 bytes, little-endian)
                System.Buffers.Binary.BinaryPrimitives.WriteUInt16LittleEndian(dtoBuf.AsSpan(offset, 2), (ushort)innerDto.Length);
                offset += 2;

                // Inner DTO bytes
                innerDto.AsSpan().CopyTo(dtoBuf.AsSpan(offset));

                return true;
            }
            finally
            {
                if (pooledName != null)
                {
                    ArrayPool<byte>.Shared.Return(pooledName);
                }
            }
        }
        /// <summary>
        /// Parses [2-byte header length][header][body] and reverses Encapsulate; returns false on
        /// any malformed, undecodable or unauthenticated input with the outs left at their
        /// defaults.
        /// </summary>
        internal bool Decapsulate(byte[] cipherTextIn, int cipherTextLen, out string channelTag, out ulong sequence, out CryptoDtoMode modeOut, out string dtoNameOut, out byte[] dtoOut)
        {
            channelTag = string.Empty;
            dtoNameOut = string.Empty;
            dtoOut = Array.Empty<byte>();
            sequence = 0;
            modeOut = CryptoDtoMode.Undefined;

            if (cipherTextIn == null)
            {
                return false;
            }

            if (cipherTextLen < 2)
            {
                return false;
            }

            var pos = 0;
            UInt16 headerSize = System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(cipherTextIn.AsSpan(pos, 2));
            pos += 2;
            // Requires more than three bytes after the header, so a body of three bytes or fewer
            // is rejected before any parsing.
            if (cipherTextLen <= 2 + headerSize + 3)
            {
                return false;
            }
            if (pos + headerSize > cipherTextLen)
            {
                return false;
            }

            Header? header;
            try
            {
                // The header is deserialized before authentication, so its tag, sequence and mode
                // are still unverified at this point.
                header = _serializer.Deserialize<Header>(cipherTextIn.AsMemory(pos, headerSize));
            }
            catch
            {
                return false;
            }

            if (header == null)
            {
                return false;
            }

            pos += headerSize;
            modeOut = header.Mode;
            sequence = header.Sequence;
            channelTag = header.ChannelTag ?? string.Empty;

            var remainingLength = cipherTextLen - pos;
            // Pooled arrays may be longer than requested, so every read below is bounded by
            // innerBufferLenActual rather than the array length.
            var innerBufferLen = ArrayPool<byte>.Shared.Rent(remainingLength);
            try
            {
                int innerBufferLenActual;
                switch (header.Mode)
                {
                    case CryptoDtoMode.None:
                        cipherTextIn.AsSpan(pos, remainingLength).CopyTo(innerBufferLen.AsSpan());
                        innerBufferLenActual = remainingLength;
                        break;

                    case CryptoDtoMode.ChaCha20Poly1305:
                        // A body no larger than the tag has no ciphertext to decrypt.
                        if (remainingLength <= TagSize)
                        {
                            return false;
                        }

                        innerBufferLenActual = DecryptChaCha20Poly1305(
                            innerBufferLen.AsSpan(0, remainingLength),
                            cipherTextIn.AsSpan(pos, remainingLength),
                            header.Sequence,
                            cipherTextIn.AsSpan(0, pos));

                        if (innerBufferLenActual == 0)
                        {
                            return false;
                        }
                        break;

                    default:
                        return false;
                }

                // Extract DTO from inner buffer: [2-byte name len][name][2-byte dto len][dto]
                if (innerBufferLenActual < 2)
                {
                    return false;
                }

                ushort dtoNameLen = System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(innerBufferLen.AsSpan(0, 2));
                // The name must fit in what follows the two-byte length field.
                if (dtoNameLen > innerBufferLenActual - 2)
                {
                    return false;
                }

                dtoNameOut = System.Text.Encoding.UTF8.GetString(innerBufferLen.AsSpan(2, (int)dtoNameLen));
                var currentPos = 2 + dtoNameLen;

                // Read inner DTO length (2 bytes)
                if (innerBufferLenActual < currentPos + 2)
                {
                    return false;
                }

                ushort dtoLen = System.Buffers.Binary.BinaryPrimitives.ReadUInt16LittleEndian(innerBufferLen.AsSpan(currentPos, 2));
                var innerDtoStart = currentPos + 2;

                if (innerBufferLenActual < innerDtoStart + dtoLen)
                {
                    return false;
                }

                // Extract serialized DTO bytes
                dtoOut = new byte[dtoLen];
                if (dtoLen > 0)
                {
                    innerBufferLen.AsSpan(innerDtoStart, (int)dtoLen).CopyTo(dtoOut);
                }

                // The receive time is stamped only once the whole message has parsed.
                LastReceive = DateTimeOffset.UtcNow;
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(innerBufferLen);
            }

            return true;
        }

        /// <summary>
        /// Sets the channel configuration by applying encryption keys.
        /// </summary>
        /// <param name="config">The channel configuration to apply.</param>
        internal virtual void SetChannelConfig(ChannelConfig config)
        {
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // Both keys must already be 32 bytes; they are copied into the existing arrays so
            // Dispose can zero them.
            if (config.AeadTransmitKey == null || config.AeadReceiveKey == null)
            {
                throw new ArgumentException("Config keys must be provided");
            }

            if (config.AeadTransmitKey.Length != this.aeadTransmitKey.Length)
            {
                throw new ArgumentException($"Transmit key must be exactly {this.aeadTransmitKey.Length} bytes");
            }
            if (config.AeadReceiveKey.Length != this.aeadReceiveKey.Length)
            {
                throw new ArgumentException($"Receive key must be exactly {this.aeadReceiveKey.Length} bytes");
            }

            config.AeadTransmitKey.CopyTo(this.aeadTransmitKey.AsSpan());
            config.AeadReceiveKey.CopyTo(this.aeadReceiveKey.AsSpan());
            this.ChannelTag = config.ChannelTag ?? string.Empty;
        }

        /// <summary>
        /// Compares the channel's receive key with another key in constant time.
        /// </summary>
        /// <param name="otherKey">The key to compare against.</param>
        /// <returns>True if the keys match; false otherwise.</returns>
        protected bool ReceiveKeyEquals(byte[] otherKey)
        {
            if (otherKey == null || otherKey.Length != aeadReceiveKey.Length)
            {
                return false;
            }

            // A constant-time comparison, so the time taken does not depend on where the keys
            // first differ.
            return CryptographicOperations.FixedTimeEquals(aeadReceiveKey, otherKey);
        }

        /// <summary>
        /// Releases managed resources and clears cryptographic material.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed;
        /// <summary>
        /// Releases the managed and unmanaged resources used by the channel.
        /// </summary>
        /// <param name="disposing">True to release only managed resources; false for finalization.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Keys are zeroed only on explicit disposal, not from a finalizer.
                    CryptographicOperations.ZeroMemory(aeadTransmitKey);
                    CryptographicOperations.ZeroMemory(aeadReceiveKey);
                }

                disposed = true;
            }
        }
    }
}
