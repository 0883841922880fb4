/*
 * Represents one colour block of an embroidery design as it appears in a machine status. The Id
 * packs a design number and a block number separated by a colon, which the two derived properties
 * split apart. The class also provides a field-by-field value comparison.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Cyvarix.Crafting.Services
{
    public class ColorBlock
    {
        // RESPONSE
        //-------------------------------------------------      
        public long Index { get; set; }
        public string Id { get; set; }

        /// <summary>
        /// Id has the form "design:block"; for example, "12:3" gives BlockNumber "3" and
        /// DesignNumber "12". A null Id throws NullReferenceException, and an Id with no colon
        /// makes BlockNumber throw IndexOutOfRangeException.
        /// </summary>
        public string BlockNumber => Id.Split(':')[1];
        public string DesignNumber => Id.Split(':')[0];

        public bool BaseBlock { get; set; }
        public string CuttingNeedleNumber { get; set; }
        public object FeltingColor { get; set; }
        public object FeltingNeedleNumber { get; set; }
        public object HoopAttachmentNumber { get; set; }
        public long? NumStitches { get; set; }
        public bool StopAfter { get; set; }
        public List<ThreadColor> ThreadColors { get; set; }
        public string ThreadManufacturer { get; set; }
        public string ThreadName { get; set; }
        public string ThreadNickname { get; set; }
        public string ThreadNumber { get; set; }

        public ColorBlockType Type { get; set; }

        //-------------------------------------------------


        public int GetCuttingNeedleNumber()
        {
            // A null value defaults to needle 1; any other value goes through int.Parse, which
            // throws on non-numeric text, including "".
            if (CuttingNeedleNumber == null)
                return 1;
            return int.Parse(CuttingNeedleNumber);
        }

        /// <summary>
        /// This is an overload, not an override of object.Equals, so == and collection lookups
        /// still use reference equality. ThreadColors and the three object-typed felting and hoop
        /// fields are not compared.
        /// </summary>
        public bool Equals(ColorBlock OtherBlock)
        {
            return
                OtherBlock != null &&
                Index == OtherBlock.Index &&
                Id == OtherBlock.Id &&
                BaseBlock == OtherBlock.BaseBlock &&
                CuttingNeedleNumber == OtherBlock.CuttingNeedleNumber &&
                NumStitches == OtherBlock.NumStitches &&
                StopAfter == OtherBlock.StopAfter &&
                ThreadManufacturer == OtherBlock.ThreadManufacturer &&
                ThreadName == OtherBlock.ThreadName &&
                ThreadNickname == OtherBlock.ThreadNickname &&
                ThreadNumber == OtherBlock.ThreadNumber &&
                Type == OtherBlock.Type;
        }
    }
}
