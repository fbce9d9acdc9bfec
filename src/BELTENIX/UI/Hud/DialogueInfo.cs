/*
 * Data for one dialogue line: text key, continue callback and tree.
 */
using System;
using NodeCanvas.DialogueTrees;

namespace BELTENIX.UI.Hud
{
    public class DialogueInfo : EntityInfo
    {
        public string TextKey;
        public Action Continue;
        public DialogueTree DialogueTree;
    }
}
