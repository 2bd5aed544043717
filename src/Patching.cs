/*
 * Holds Harmony helpers that keep shared success and failure counts. Prefix and Postfix both go
 * through Patch, which catches any error, counts it and logs it instead of throwing. Require and
 * FindGenerated do throw, and ApplySystem catches those to abandon the rest of that system's
 * setup. FindRpcLogic and FindServerRpcWriter find generated network methods by name prefix.
 */
using HarmonyLib;
using MelonLoader;
using System;
using System.Linq;
using System.Reflection;

namespace CrewScaling
{
    internal static class Patching
    {
        /// <summary>
        /// These totals are shared by every system and read after all ApplySystem calls have run.
        /// </summary>
        internal static int Applied, Failed;

        /// <summary>
        /// Returns the member unchanged, so a lookup can be wrapped inline.
        /// </summary>
        internal static T Require<T>(T member, string description) where T : MemberInfo
        {
            if (member == null) throw new MissingMemberException("Game member not found: " + description);
            return member;
        }

        /// <summary>Methods the network code generator emits for RPCs.</summary>
        internal static MethodInfo FindRpcLogic(Type type, string rpcName, params Type[] parameterTypes)
            => FindGenerated(type, "RpcLogic___" + rpcName + "_", parameterTypes);
        internal static MethodInfo FindServerRpcWriter(Type type, string rpcName, params Type[] parameterTypes)
            => FindGenerated(type, "RpcWriter___Server_" + rpcName + "_", parameterTypes);

        /// <summary>
        /// Demands exactly ONE generated method matching the prefix; an ambiguity fails loudly
        /// instead of latching onto the first match. Pass the current parameter type list as
        /// parameterTypes to pick a single overload by declared type.
        /// </summary>
        static MethodInfo FindGenerated(Type type, string prefix, Type[] parameterTypes)
        {
            // Uses an ordinal prefix match on declared methods only; for an RPC named X the logic
            // prefix is "RpcLogic___X_".
            var candidates = AccessTools.GetDeclaredMethods(type).Where(m => m.Name.StartsWith(prefix, StringComparison.Ordinal));
            // A null or empty parameter list skips this filter, so several overloads can remain
            // and make the method throw.
            if (parameterTypes != null && parameterTypes.Length > 0)
                candidates = candidates.Where(m => m.GetParameters().Select(p => p.ParameterType).SequenceEqual(parameterTypes));
            var list = candidates.ToList();
            // Zero matches and several matches both throw rather than falling back to the first
            // match.
            if (list.Count != 1)
                throw new MissingMethodException($"{type.Name}: expected one {prefix}* method, found {list.Count}");
            return list[0];
        }

        internal static void Prefix(HarmonyLib.Harmony h, MethodBase target, Type patchType, string patchMethod)
            => Patch(h, target, patchType, patchMethod, prefix: true);
        internal static void Postfix(HarmonyLib.Harmony h, MethodBase target, Type patchType, string patchMethod)
            => Patch(h, target, patchType, patchMethod, prefix: false);

        static void Patch(HarmonyLib.Harmony h, MethodBase target, Type patchType, string patchMethod, bool prefix)
        {
            string desc = patchType.Name + "." + patchMethod;
            try
            {
                // A null target, as from a lookup that found nothing, is counted as a failure
                // instead of being passed to Harmony.
                if (target == null) throw new MissingMethodException("target method not found");
                var hm = new HarmonyMethod(AccessTools.Method(patchType, patchMethod));
                if (prefix) h.Patch(target, prefix: hm);
                else h.Patch(target, postfix: hm);
                Applied++;
            }
            catch (Exception e)
            {
                Failed++;
                // The null-conditionals are needed because target may be null here.
                Log.Error($"Patch {desc} -> {target?.DeclaringType?.Name}.{target?.Name} FAILED: {e.Message}");
            }
        }

        /// <summary>Apply a whole system's patches; an exception stops the rest of that system.</summary>
        internal static void ApplySystem(string name, Action apply)
        {
            // Failures inside Patch are already counted and don't throw, so this catch only sees
            // exceptions raised directly, such as from Require or FindGenerated. Patches applied
            // before that throw stay installed.
            try { apply(); }
            catch (Exception e)
            {
                Failed++;
                Log.Error("System " + name + " could not be patched and is disabled: " + e.Message);
            }
        }
    }
}
