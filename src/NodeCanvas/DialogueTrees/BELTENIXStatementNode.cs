/*
 * Dialogue node that sends a portrait, speaker name key and text key to the HUD dialogue box. It
 * stays running until the HUD invokes the continue callback, which then advances to the first
 * outgoing connection or stops the tree.
 */
using BELTENIX;
using BELTENIX.UI.Hud;
using ParadoxNotion;
using ParadoxNotion.Design;
using System;
using UnityEngine;

namespace NodeCanvas.DialogueTrees
{
	[AddComponentMenu("")]
	[Name("✫ Say - BELTENIX")]
	[Description("Make the selected Dialogue Actor to talk. You can make the text more dynamic by using variable names in square brackets\ne.g. [myVarName]")]
	public class BeltenixStatementNode : DLGNodeBase
	{
		public Sprite Portrait;
		public EntityNameKey Name;
		public string TextKey;

		protected override Status OnExecute()
		{
			// Trailing carriage returns are stripped from the text key, so a key pasted as
			// "Intro\r" is looked up as "Intro".
			var dialogueInfo = new DialogueInfo
			{
				Portrait = Portrait, 
				NameKey = Name, 
				TextKey = TextKey.TrimEnd('\r'), 
				Continue = OnDialogueContinue, 
				DialogueTree = DLGTree 
			};
			Gameplay.Instance.Hud.Dialogue.ProcessDialogueInfo(dialogueInfo);

			// Running holds the node until OnDialogueContinue marks it successful.
			return Status.Running;
		}

		protected void OnDialogueContinue()
		{
			status = Status.Success;

			// With no outgoing connection the dialogue tree stops. Otherwise only the first
			// connection is executed, with the node's resolved actor and blackboard.
			if (outConnections.Count == 0)
			{
				DLGTree.StopGraph();
			}
			else
			{
				outConnections[0].Execute(finalActor, finalBlackboard);
			}
		}
	}
}
