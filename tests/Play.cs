/*
 * Wraps a Host that writes its output to a string buffer and runs the constructor's script at
 * once. Its queries read that log and the live scene objects.
 */
using System.IO;
using System.Linq;
using Skarner.Example;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Skarner.Tests
{
    /// <summary>Runs a command script through the example's host, as the program does.</summary>
    class Play
    {
        public readonly StringWriter output = new StringWriter();
        public readonly Host host;
        public Play(string script = "")
        {
            host = new Host(output);
            Run(script);
        }
        public void Run(string script) => host.RunScript(script);
        public string Text => output.ToString();
        /// <summary>
        /// The space after the victim name keeps walker1 from matching walker10, and Trim drops
        /// carriage returns.
        /// </summary>
        public string[] Hits(string victim) => Text.Split('\n').Where(l => l.StartsWith("hit ") && l.Contains("-> " + victim + " ")).Select(l => l.Trim()).ToArray();
        public RoR2.CharacterBody Enemy(int number) => host.enemies[number - 1];
        public GameObject[] Effects(string name) => World.LiveObjects().Where(g => g.name == name + "(Clone)").ToArray();
    }
}
