/*
 * Checks that InstallerOpt fills its fields through GetOpt parsing, and that GetArg forwards one
 * option at a time.
 */
using BrilaLix.InstallerWrapper;
using Xunit;

namespace BrilaLix.InstallerWrapper.Tests
{
    public class InstallerOptTests
    {
        [Fact]
        public void ParseReadsEachOptionForm()
        {
            InstallerOpt opt = new InstallerOpt();
            // These cover every prefix form, an inline value, a value in the next word, an
            // upper-case name, and the unknown "-nothing", whose following plain word is skipped.
            // The string option "-c" comes last with no value.
            opt.Parse(new string[] { "-s", "--pf=C:\\BrilaLix", "/pd", "D:\\Data", "-COUNTRY", "BR", "-nothing", "word", "-c" });

            Assert.True(opt.s);
            Assert.Equal("C:\\BrilaLix", opt.pf);
            Assert.Equal("D:\\Data", opt.pd);
            Assert.Equal("BR", opt.country);
            // A bool that is not given keeps its default of false.
            Assert.False(opt.skipSysPrep);
            Assert.Equal(string.Empty, opt.c);
        }

        [Fact]
        public void GetArgForwardsKnownOptionsOnly()
        {
            InstallerOpt opt = new InstallerOpt();
            string[] args = { "/S", "-pf", "C:\\Program Files\\BrilaLix\"", "-pd=", "-unknown", "-md5=abc" };
            int index = 0;

            Assert.Equal("/S", opt.GetArg(args, ref index));
            index = 1;
            // The separate value is joined with '=' and quoted, and index moves to 2, the value's
            // position.
            Assert.Equal("-pf=\"C:\\Program Files\\BrilaLix\"", opt.GetArg(args, ref index));
            Assert.Equal(2, index);
            index = 3;
            // An empty inline value and an unknown option both give null, so nothing is forwarded
            // for them.
            Assert.Null(opt.GetArg(args, ref index));
            index = 4;
            Assert.Null(opt.GetArg(args, ref index));
            index = 5;
            Assert.Equal("-md5=\"abc\"", opt.GetArg(args, ref index));
        }
    }
}
