/*
 * Behaviour-tree action that points a LocalizeText component at a new localization key and
 * succeeds immediately.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions 
{
    [Category("BELTENIX - Comics")]
	[Description("Sets a text string on a UI Text")]
    [Name("Set Text")]
    public class SetText : ActionTask {

        public LocalizeText TargetText;
        public string NewKey;

		protected override string info
		{
			// A null key shows as an empty value in the label.
			get { return ( TargetText != null ? TargetText.name + "." : string.Empty ) + "Key =" + ( NewKey != null ? NewKey : string.Empty ); }
		}

		protected override void OnExecute()
		{
            // This assigns a key, not display text.
            TargetText.Key = NewKey;
			EndAction(true);
		}
	}
}
