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
            hero.HeroProfile.Inventory[Items.Id(0x25)] = 1;
            BeltenixGame.Instance.UIStack.Push(Comics.Transmitter);
            RunUntil(() => Object.FindObjectOfType<Comic>() != null, 1f, "c");
            Frames(2);
            var dial = Program.Find("Dial");
            var rot = dial.GetComponent<ComicRotatable>();
            o.WriteLine($"dial enabled {rot.enabled} pos {dial.transform.position} lossy {dial.transform.lossyScale} cam {Camera.main.transform.position} ortho {Camera.main.orthographicSize}");
            var sp = Camera.main.WorldToScreenPoint(dial.transform.position);
            o.WriteLine($"screen {sp} box bounds {dial.GetComponent<BoxCollider2D>().bounds} TC {TouchController.Instance}");
            var w = Camera.main.ScreenToWorldPoint(sp + new Vector3(100,0,0));
            o.WriteLine($"back {w} overlap {dial.GetComponent<BoxCollider2D>().OverlapPoint(w)}");
            var fsm = Object.FindObjectOfType<Comic>().GetComponent<NodeCanvas.StateMachines.FSMOwner>();
            o.WriteLine($"fsm running {fsm.isRunning} state {fsm.FSM.currentState}");
            o.WriteLine(string.Join("\n", LoggedErrors()));
            hero.transform.position = Program.Find("ComicFan").transform.position + Vector3.right;
            o.WriteLine($"fan {Program.Find("ComicFan").transform.position} hero {hero.transform.position} {hero.transform.localScale}");
        }
    }
}
