/*
 * Walks two byte buffers, one of SNMP records and one of APDU records, each a run of records made
 * of a tag byte, a two-byte big-endian length and the payload. Each GetNext call returns the next
 * payload, advances that buffer's own index and counts it in the matching line number, setting eof
 * when no record can be read. ResetIndexes rewinds both readers so the buffers can be walked
 * again.
 */
using System;

namespace LORRIVEX.EcoLockConfigurator.G7Communication.EcoLockService.FirmwareUpdate
{
    public class HidSeFirmwareContainer
    {
        public enum TAG_TYPE
        {
            TAG_TYPE_INVALID = 0x00,
            TAG_TYPE_APDU_REQ = 0x10,
            TAG_TYPE_APDU_RESP = 0x11,
            TAG_TYPE_SNMP_REQ = 0x12,
            TAG_TYPE_SNMP_RESP = 0x13,
        }

        public int LineNumberSnmp
        {
            get
            {
                return lineNumberSnmp;
            }
        }

        public int LineNumberApdu
        {
            get
            {
                return lineNumberApdu;
            }
        }



        private byte[] snmpData;
        private byte[] apduData;

        private bool validData;

        private int maxLineNumberSnmp;
        private int maxLineNumberApdu;

        private int indexSnmp;
        private int indexApdu;

        private int lineNumberSnmp;
        private int lineNumberApdu;

        /// <summary>
        /// Empty buffers mark the container invalid but are still stored, and their readers report
        /// eof at once.
        /// </summary>
        public HidSeFirmwareContainer(byte[] snmpData, byte[] apduData)
        {
            if ( (snmpData.Length == 0) || (apduData.Length == 0) )
            {
                validData = false;
            }
            else
            {
                validData = true;
            }

            this.snmpData = snmpData;
            this.apduData = apduData;
        }

        public void ResetIndexes()
        {
            indexSnmp = 0;
            indexApdu = 0;
            lineNumberApdu = 0;
            lineNumberSnmp = 0;
        }

        public byte[] GetNextSnmpData(out TAG_TYPE tagType, out bool eof)
        {
            byte[] elem = Array.Empty<byte>();
            tagType = TAG_TYPE.TAG_TYPE_INVALID;

            // Three bytes must remain for tag and length; an unknown tag leaves the index unmoved,
            // so every further call reports eof again. A length running past the buffer end makes
            // Array.Copy throw.
            if ( indexSnmp + 2 < snmpData.Length &&
                 ( (snmpData[indexSnmp] == (byte)TAG_TYPE.TAG_TYPE_SNMP_REQ) || (snmpData[indexSnmp] == (byte)TAG_TYPE.TAG_TYPE_SNMP_RESP) ) )
            {
                tagType = (TAG_TYPE)(snmpData[indexSnmp]);
                indexSnmp += 1;

                // Big-endian length: bytes 0x01 0x2C give 256 + 44 = 300.
                int size = (snmpData[indexSnmp++] << 8) & (0xFF00);
                size += snmpData[indexSnmp++];

                // A zero length returns eof yet leaves the index past its three header bytes, so
                // another call reads the record after it.
                if (size > 0)
                {
                    elem = new byte[size];
                    Array.Copy(snmpData, indexSnmp, elem, 0, size);

                    indexSnmp += size;
                    eof = false;
                    lineNumberSnmp +=1;
                    return elem;
                }
            }
            
            eof = true;
            return elem;
        }

        public byte[] GetNextApduData(out TAG_TYPE tagType, out bool eof)
        {
            byte[] elem = new byte[0];
            tagType = TAG_TYPE.TAG_TYPE_INVALID;

            // Only the request tag is accepted here, so a 0x11 response tag ends the walk with
            // eof.
            if ( indexApdu + 2 < apduData.Length && apduData[indexApdu] == (byte)TAG_TYPE.TAG_TYPE_APDU_REQ )
            {
                tagType = TAG_TYPE.TAG_TYPE_APDU_REQ;
                indexApdu += 1;

                int size = (apduData[indexApdu++] << 8) & (0xFF00);
                size += apduData[indexApdu++];

                if (size > 0)
                {
                    elem = new byte[size];
                    Array.Copy(apduData, indexApdu, elem, 0, size);

                    indexApdu += size;
                    eof = false;
                    lineNumberApdu +=1;

                    return elem;
                }
            }

            eof = true;

            return elem;
        }
    }
}
