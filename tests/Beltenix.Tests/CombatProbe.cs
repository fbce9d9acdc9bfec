using System.Linq;
using BELTENIX;
using Host;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Beltenix.Tests
{
    public class CombatProbe : GameTest
    {
        private readonly ITestOutputHelper output;
        public CombatProbe(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Probe()
        {
            var hero = StartGame();
            Seconds(2);
            Input.SetAxis("Horizontal", 1); Seconds(1); Input.SetAxis("Horizontal", 0);
            Seconds(3);
            Input.SetAxis("Horizontal", 1); Frames(150); Input.SetAxis("Horizontal", 0);
            for (int i = 0; i < 90; i++)
            {
                var target = Object.FindObjectsOfType<Enemy>().FirstOrDefault(e => !e.IsDead() && !(e is Landmine));
                if (target != null) hero.LookAt(target.transform.position);
                Input.SetButton("J", true); Frames(1); Input.SetButton("J", false); Frames(23);
                if (i % 3 == 0) output.WriteLine(Status.Line() + " | " + string.Join(", ", Object.FindObjectsOfType<Enemy>().Select(e => e.name + e.transform.position + Status.StateName(e) + e.Health.Value + "/" + e.QuestKey)));
            }
            foreach (var l in Debug.TakeLog()) output.WriteLine(l.type + " " + l.message);
        }
    }
}
