/*
 * Gives GAFCustomResourceDelegate two factories that use reflection to turn a method name into a
 * Func<string, GAFTexturesResourceInternal>. One factory binds to an instance target, the other to
 * a static method on a named type.
 */
using System;
using GAFInternal.Assets;
using GAFInternal.Core;

namespace GAF.Core
{
    public static class GAFCustomDelegateCreator
    {
        public static void Init()
        {
            GAFCustomResourceDelegate.DelegateCreator = Creator;
            GAFCustomResourceDelegate.StaticDelegateCreator = StaticCreator;
        }

        private static Func<string, GAFTexturesResourceInternal> Creator(object _Target, string _Method)
        {
            // The method is found by name on the target's runtime type and must match the Func
            // signature, or CreateDelegate throws.
            return Delegate.CreateDelegate(typeof (Func<string, GAFTexturesResourceInternal>), _Target,
                _Target.GetType().GetMethod(_Method)) as Func<string, GAFTexturesResourceInternal>;
        }

        private static Func<string, GAFTexturesResourceInternal> StaticCreator(string _TargetTypeString,
            string _Method)
        {
            // The name must be resolvable by Type.GetType; a null result fails at GetMethod.
            Type _TargetType = Type.GetType(_TargetTypeString);

            return Delegate.CreateDelegate(typeof (Func<string, GAFTexturesResourceInternal>), null,
                _TargetType.GetMethod(_Method)) as Func<string, GAFTexturesResourceInternal>;
        }
    }
}
