/*
 * Checks the script host's basic output: the survivor banner, the spawn lines and the status
 * lines. It also checks that each bad line prints an error naming its line while the later lines
 * still run.
 */
using Xunit;

namespace Skarner.Tests
{
    public class StartTests
    {
        [Fact]
        public void ScriptSpawnsAndShowsStatus()
        {
            var play = new Play("spawn walker 0 0 4\nstatus");
            Assert.Contains("survivor Skarner: Primordial Sovereign", play.Text);
            Assert.Contains("spawned walker1 (Monster) at (0.00, 0.00, 4.00)", play.Text);
            Assert.Contains("player Skarner at (0.00, 0.00, 0.00) health 220.00/220.00", play.Text);
            Assert.Contains("enemy walker1 (Monster) at (0.00, 0.00, 4.00) health 480.00/480.00", play.Text);
        }

        [Fact]
        public void WrongLinesPrintOneLineErrorsAndTheScriptGoesOn()
        {
            var play = new Play("bogus\nspawn walker 0\nspawn dragon 0 0 0\npress jump\nstatus");
            // The four faults are an unknown command, missing coordinates, an unknown enemy kind
            // and an unknown skill. Every spawn fails, so no enemy exists.
            foreach (var line in new[] { 1, 2, 3, 4 }) Assert.Contains($"error: line {line}: ", play.Text);
            Assert.Contains("player Skarner", play.Text);
            Assert.Empty(play.host.enemies);
        }
    }
}
