/*
 * Parses and builds BER-style tag-length-value records. A record is constructed when bit 0x20 of
 * its first tag byte is set: its value is then a list of child TLVs, otherwise a raw byte array.
 * Parsing reads the tag, then the length, then either raw bytes or child records from a
 * MemoryStream. getTLV writes tag bytes, a DER-style length and the value, rebuilding a
 * constructed value from its children on every call. Children can be added, removed and searched;
 * find and findIndex remember the tag and the hit position so findNextTLV can continue the search.
 */
using System.IO;
using System.Collections.Generic;

namespace LandeRen.Foundation.Common.WhiteboxAES
{
    public class TLV
    {
        /// <summary>
        /// The tag bytes packed big-endian into an int, e.g. 9F 81 01 becomes 0x9F8101.
        /// </summary>
        public readonly int tag;
        public readonly byte[] tagBytes;
        public readonly bool constructed;
        /// <summary>
        /// Null for constructed records.
        /// </summary>
        private byte[] value;

        /// <summary>
        /// Null for primitive records, so append, delete, find and index need a constructed TLV.
        /// </summary>
        private List<TLV> tags;
        private int tagToFind;
        /// <summary>
        /// Position of the last hit from find, findIndex or findNextTLV, and -1 after a miss in
        /// find or findIndex.
        /// </summary>
        private int indexLastOccurrence = -1;

        public TLV(int tag) : this(tag, null)
        {                
        }

        public TLV(int tag, byte[] value)
        {
            this.tag = tag;
            this.tagBytes = getTagBytes();
            
            this.constructed = (tagBytes[0] & 0x20) == 0x20;
            
            // A null value counts as empty: no children, or a zero-length primitive value.
            if(value == null) value = new byte[0];
            MemoryStream buffer = new MemoryStream(value);

            if(constructed)
            {
                tags = new List<TLV>();
                // Children are parsed until the input runs out, so the value must be made only of
                // complete records.
                while(buffer.Length - buffer.Position > 0)
                {
                    tags.Add(new TLV(buffer));
                }
            }
            else
            {
                // The primitive value is copied into a new array; the caller's array is not kept.
                this.value = new byte[value.Length];
                buffer.Read(this.value, 0, this.value.Length);
            }
        }

        public TLV(byte[] bytes) : this(new MemoryStream(bytes))
        {
        }

        public TLV(MemoryStream buffer)
        {
            this.tag = getTag(buffer);
            this.tagBytes = getTagBytes();

            this.constructed = (tagBytes[0] & 0x20) == 0x20;
            int length = getL(buffer);

            if(constructed)
            {
                // End of this record's value. The loop stops here or at the end of the stream,
                // whichever comes first.
                long pos = buffer.Position + length;
                tags = new List<TLV>();
                while(buffer.Position < pos)
                {
                    if (buffer.Length - buffer.Position > 0)
                    {
                        tags.Add(new TLV(buffer));
                    }
                    else break;
                }
            }
            else
            {
                this.value = new byte[length];
                // MemoryStream.Read returns fewer bytes near the end of the stream, so a short
                // input leaves the tail of value zero without an error.
                buffer.Read(this.value, 0, this.value.Length);
            }
        }

        public virtual byte[] getTLV()
        {
            byte[] value = getValue();

            MemoryStream buffer = new MemoryStream();

            byte[] temp = getTagBytes();
            buffer.Write(temp, 0, temp.Length);

            // The length is taken from the value as serialized now, so children appended later are
            // counted.
            temp = getL(value);
            buffer.Write(temp, 0, temp.Length);

            buffer.Write(value, 0, value.Length);

            byte[] returnValue = buffer.ToArray();

            return returnValue;
        }


        private byte[] getTagBytes()
        {
            byte[] tagBytes;

            // The size follows the magnitude: 0x9F8101 takes three bytes, 0x5F20 two, 0x30 one.
            if (tag > 0xffff)
            {
                tagBytes = new byte[3];
                tagBytes[0] = (byte)(tag >>> 16);
                tagBytes[1] = (byte)(tag >>> 8);
                tagBytes[2] = (byte)tag;
            }
            else if (tag > 0xff)
            {
                tagBytes = new byte[2];
                tagBytes[0] = (byte)(tag >>> 8);
                tagBytes[1] = (byte)tag;
            }
            else
            {
                tagBytes = new byte[1];
                tagBytes[0] = (byte)tag;
            }

            return tagBytes;
        }

        public virtual byte[] getL(byte[] value)
        {
            int size = value.Length;
            byte[] l;
            // Up to 127 fits in one byte. Longer lengths get 0x81 to 0x83 plus that many bytes:
            // 200 gives 81 C8, and 300 gives 82 01 2C.
            if (size > 0xffff)
            {
                l = new byte[4];
                l[0] = (byte)0x83;
                l[1] = (byte)(size >>> 16);
                l[2] = (byte)(size >>> 8);
                l[3] = (byte)size;
            }
            else if (size > 0xff)
            {
                l = new byte[3];
                l[0] = (byte)0x82;
                l[1] = (byte)(size >>> 8);
                l[2] = (byte)size;
            }
            else if (size > 127)
            {
                l = new byte[2];
                l[0] = (byte)0x81;
                l[1] = (byte)size;
            }
            else
            {
                l = new byte[1];
                l[0] = (byte)size;
            }
            return l;
        }

        public virtual byte[] getValue()
        {
            // A constructed value is rebuilt from its children on each call. A primitive returns
            // the stored array itself.
            if(constructed)
            {
                MemoryStream buffer = new MemoryStream();
                foreach(TLV tag in tags)
                {
                    byte[] toPut = tag.getTLV();
                    buffer.Write(toPut, 0, toPut.Length);
                }

                return buffer.ToArray();
            }

            return this.value;
        }

        /// <summary>
        /// Handy for serially adding TLV's to already existing TLV's
        /// </summary>
        public virtual void append(TLV tlvToAppend)
        {
            tags.Add(tlvToAppend);
        }

        /// <summary>
        /// Handy for serially adding TLV's to already existing TLV's
        /// </summary>
        public virtual void append(int tag, byte[] value)
        {
            append(new TLV(tag, value));
        }


        public virtual void deleteByIndex(int index)
        {
            tags.RemoveAt(index);
        }

        public virtual void deleteByTag(int tag)
        {
            // i advances only when nothing was removed, so adjacent matches are all deleted.
            for(int i=0; i < tags.Count; )
            {
                TLV tlvToRemove = tags[i];

                if(tlvToRemove.tag == tag)
                {
                    tags.Remove(tlvToRemove);
                }
                else
                {
                    i++;
                }
            }
        }

        public virtual TLV find(int tag)
        {
            // Remembered so findNextTLV can continue with the same tag.
            tagToFind = tag;

            for(int i=0; i < tags.Count; i++)
            {
                TLV tlv = tags[i];
                if(tlv.tag == tag)
                {
                    this.indexLastOccurrence = i;
                    return tlv;
                }
            }

            this.indexLastOccurrence = -1;
            
            return null;
        }

        public virtual int findIndex(int tag)
        {
            tagToFind = tag;

            for (int i = 0; i < tags.Count; i++)
            {
                if (tags[i].tag == tag)
                {
                    this.indexLastOccurrence = i;
                    return i;
                }
            }

            this.indexLastOccurrence = -1;

            return -1;
        }

        public virtual TLV findNextTLV()
        {
            // Resumes just after the last hit: if find(0x04) matched index 1, this scans from
            // index 2. A miss here leaves indexLastOccurrence unchanged.
            for (int i = indexLastOccurrence + 1; i < tags.Count; i++)
            {
                TLV tlv = tags[i];
                if (tlv.tag == tagToFind)
                {
                    this.indexLastOccurrence = i;
                    return tlv;
                }
            }
            return null;
        }

        public virtual TLV index(int index)
        {
            return tags[index];
        }

        public virtual int getSize()
        {
            // -1 tells a primitive record from a constructed one with no children.
            if(tags == null) return -1;
            return tags.Count;
        }

        private int getTag(MemoryStream buffer)
        {
            int first;
            
            do
            {
                // Skips 0x00 and 0xFF filler bytes while data remains. At the end of the stream,
                // ReadByte gives -1, which the mask turns into 0xFF.
                first = buffer.ReadByte() & 0xff;
            } while ((first == 0xff || first == 0x00) && buffer.Length - buffer.Position > 0);
            
            int tag = first;

            // Low five bits all set mean a multi-byte tag: further bytes are appended while their
            // high bit is set, or until the stream ends. Example: 9F 81 01 gives 0x9F8101, and 5F 20
            // gives 0x5F20.
            if ((first & 0x1F) == 0x1F)
            {
                do {
                    tag <<= 8;
                    first = buffer.ReadByte();
                    tag |= (first & 0xff);
                } while(first != -1 && (first & 0x80) == 0x80);
            }

            return tag;
        }

        private int getL(MemoryStream buffer)
        {
            int length = buffer.ReadByte() & 0xFF;

            if ((length & 0x80) == 0x80)
            {
                // Long form: the low four bits count the following length bytes, which are read
                // big-endian, so 82 01 2C gives 300.
                int fields = (length & 0xf);
                length = 0;

                while (fields-- > 0)
                {
                    length <<= 8;
                    length = length + (buffer.ReadByte() & 0xff);
                }
            }

            return length;
        }

        public class Tag
        {
            public const int BOOLEAN = 0x01;
            public const int INTEGER = 0x02;
            public const int BIT_STRING = 0x03;
            public const int OCTET_STRING = 0x04;
            public const int NULL = 0x05;
            public const int OBJECT_IDENTIFIER = 0x06;
            /// <summary>
            /// These values include the constructed bit, so SEQUENCE is 0x30 and SET is 0x31.
            /// </summary>
            public const int SEQUENCE = 0x10 | 0x20;
            public const int SET = 0x11 | 0x20;
        }
    }
}
