using System.Linq;
using BELTENIX;
using BELTENIX.UI.Comics;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Xunit.Abstractions;

namespace Beltenix.Tests
{
    public class ZzComicsScratch : GameTest
    {
        private readonly ITestOutputHelper o;
        public ZzComicsScratch(ITestOutputHelper o) { this.o = o; }
        [Fact]
        public void Scratch()
        {
            var hero = StartGame();
            RunUntil(() => Status.StateName(hero) == "Idle", 3f, "idle");
            hero.transform.position = Program.Find("ComicFan").transform.position + Vector3.right;
            Frames(1);
            Input.SetButton("J", true);
            Frames(1);
            Input.SetButton("J", false);
            for (int k = 0; k < 10; k++) { Frames(3); o.WriteLine($"top {BeltenixGame.Instance.UIStack.Peek()} comic {Object.FindObjectOfType<Comic>()} hero {hero.transform.position} {Status.StateName(hero)}"); }
            o.WriteLine(string.Join("\n", LoggedErrors()));
        }
    }
}
