/*
 * Holds one named setting with its value, kind and optional choices. It builds the text used to
 * read or write that setting, passes it to a caller-supplied function and returns the function's
 * reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScpiUtils;

namespace ConfigEditor
{
    public class BlockProperty
    {
        string name;

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                var nameParts = Name.Split(":".ToArray());
                // The block name is the part before the first colon, so "ADC:GAIN" gives "ADC". A
                // name without a colon gives "".
                BlockName = (nameParts.Length > 1) ? nameParts.First() : "";
            }
        }
        public string BlockName { get; private set; }
        public BlockPropertyType Type { get; set; }
        public virtual string Value { get; set; }
        public List<string> Choices { get; set; }
        public virtual string Write(Func<string, string> writter)
        {
            return writter(WriteCommand);
        }
        public virtual string Read(Func<string, string> reader)
        {
            return reader(ReadCommand);
        }

        protected ScpiCommand WriteCommand
        {
            get
            {
                // ReadWrite yields "NAME value". WriteOnly yields "NAME value", or just "NAME"
                // when Value is null. Any other type yields "".
                switch (Type)
                {
                    case BlockPropertyType.ReadWrite:
                        return Name + " " + Value;
                    case BlockPropertyType.WriteOnly:
                        return (Value != null) ? Name + " " + Value : Name;
                    default:
                        return "";
                }
            }
        }
        protected ScpiCommand ReadCommand
        {
            get
            {
                // Every type except WriteOnly is read with the name followed by "?", for example
                // "ADC:GAIN?".
                return (Type != BlockPropertyType.WriteOnly) ? Name + "?" : "";
            }
        }
    }

}
