/*
 * Checks how ScpiCommand reads text through its implicit conversion from string: the command type,
 * name and argument, splitting compound lines along their header path, joining, reducing repeated
 * paths, abbreviating headers and refusing non-ASCII input.
 */
using ScpiUtils;
using Xunit;

namespace Tests
{
    public class ScpiUtilsTests
    {
        [Fact]
        public void ReadsGetterAndSetterFromString()
        {
            ScpiCommand getter = "MEASure:VOLTage?";
            ScpiCommand setter = "DELA1:VAL  1,  2";
            Assert.Equal(ScpiCommandType.Getter, getter.Type);
            Assert.Equal("MEASure:VOLTage", getter.Name);
            Assert.Null(getter.Argument);
            Assert.Equal(ScpiCommandType.Setter, setter.Type);
            // The runs of spaces inside the argument collapse to one: "1,  2" reads as "1, 2".
            Assert.Equal("1, 2", setter.Argument);
        }

        [Fact]
        public void SplitsCompoundLineWithHeaderPath()
        {
            ScpiCommand line = "SOUR:VOLT 1;CURR 2;:STAR:MODE INT";
            Assert.Equal(ScpiCommandType.SequenceOfCommands, line.Type);
            // CURR 2 has no leading colon and takes the SOUR: path of the command before it; :STAR
            // starts again from the root.
            Assert.Equal(new[] { "SOUR:VOLT 1", "SOUR:CURR 2", "STAR:MODE INT" }, System.Array.ConvertAll(line.Split(), c => (string)c));
            // The colon in C:\a is part of the argument, so NAME 2 takes REC: from the header path
            // only.
            Assert.Equal("REC:NAME 2", (string)new ScpiCommand("REC:FILE C:\\a;NAME 2").Split()[1]);
        }

        [Fact]
        public void JoinsAndReducesCommands()
        {
            // Join starts each later command at the root with a leading colon.
            Assert.Equal("A 1;:B 2", (string)ScpiCommand.Join("A 1", "B 2"));
            // Reduce drops A: from the second command because it repeats the first command's path;
            // B keeps its root colon.
            Assert.Equal("A:X 1;Y 2;:B 3", (string)new ScpiCommand("A:X 1;:A:Y 2;:B 3").Reduce());
            // The colon inside the argument 12:30 does not change the path that Reduce compares.
            Assert.Equal("REC:FILE 12:30;NAME 2", (string)new ScpiCommand("REC:FILE 12:30;:REC:NAME 2").Reduce());
        }

        [Fact]
        public void MultiLineInputReadsAsSequence()
        {
            ScpiCommand text = "A 1\n\n:B 2\n";
            // Each line reads as a command from the root, and empty lines are dropped.
            Assert.Equal("A 1;:B 2", (string)text);
        }

        [Fact]
        public void AbbreviatesHeadersOnly()
        {
            Assert.Equal("MEAS:VOLT?", (string)new ScpiCommand("MEASure:VOLTage?").Abbreviate());
            // Only the uppercase part of each header is kept; arguments such as rising and 1e-9
            // are left as they are.
            Assert.Equal("DELA:VAL 1e-9;:STAR:MODE rising", (string)new ScpiCommand("DELAy:VALue 1e-9;:STARt:MODE rising").Abbreviate());
        }

        [Fact]
        public void RefusesNonAsciiCommand()
        {
            // The µ sign is outside ASCII, so construction itself throws.
            Assert.Throws<InvalidScpiCommandException>(() => new ScpiCommand("DELA:VAL 5µs"));
        }

        [Fact]
        public void EmptyInputIsAnEmptyGetter()
        {
            ScpiCommand empty = "  ";
            Assert.Null(empty.Name);
            Assert.Equal(ScpiCommandType.Getter, empty.Type);
            // An empty command splits into no commands.
            Assert.Empty(new ScpiCommand("").Split());
        }
    }
}
