using System.IO;
using System.Linq;
using Xunit;

namespace dradalix.Tests
{
    public class StartupTests
    {
        [Fact]
        public void Loading_greets_and_setconfig_answers()
        {
            Run run = Cad.Host(Cad.Frames, "setconfig");
            Assert.Contains("Hello ZWCad alnono1!", run.Output);
            Assert.Contains("Hello ZWCad m_setconfig!", run.Output);
        }
    }
}
