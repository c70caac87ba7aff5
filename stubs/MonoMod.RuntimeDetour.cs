// Replacement for MonoMod.RuntimeDetour (not served here): Hook and HookEndpointManager, handing
// the detouring to Lib.Harmony. One Harmony prefix per hooked method runs the hook chain, the
// newest hook outermost, each hook's orig calling the next and the last one the original.
// Hooks on void instance methods only, the kind the plugin makes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour
{
    public class Hook
    {
        private readonly MethodBase from;
        private readonly Delegate to;

        /// <summary>
        /// The hook takes effect only when Apply is called here; MonoMod's Hook applies itself in
        /// its constructor by default.
        /// </summary>
        public Hook(MethodBase from, Delegate to)
        {
            this.from = from;
            this.to = to;
        }

        public void Apply()
        {
            HookGen.HookEndpointManager.Add(from, to);
        }
    }
}

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> chains = new Dictionary<MethodBase, List<Delegate>>();
        [ThreadStatic]
        private static MethodBase runOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!chains.TryGetValue(method, out List<Delegate> chain))
            {
                chain = new List<Delegate>();
                chains.Add(method, chain);
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
            }
            chain.Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook)
        {
            if (chains.TryGetValue(method, out List<Delegate> chain))
                chain.Remove(hook);
        }

        private static bool Prefix(object __instance, object[] __args, MethodBase __originalMethod)
        {
            if (runOriginal == __originalMethod)
            {
                runOriginal = null;
                return true;
            }
            List<Delegate> chain = chains[__originalMethod];
            if (chain.Count == 0)
                return true;
            Call(chain.ToArray(), chain.Count - 1, __originalMethod, __instance, __args);
            return false;
        }

        private static void Call(Delegate[] chain, int level, MethodBase method, object self, object[] args)
        {
            if (level < 0)
            {
                runOriginal = method;
                method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, args, null);
                return;
            }
            Delegate hook = chain[level];
            Type origType = hook.Method.GetParameters()[0].ParameterType;
            Action<object, object[]> next = (nextSelf, nextArgs) => Call(chain, level - 1, method, nextSelf, nextArgs);
            object[] hookArgs = new object[] { Wrap(origType, next), self }.Concat(args).ToArray();
            hook.Method.Invoke(hook.Target, BindingFlags.DoNotWrapExceptions, null, hookArgs, null);
        }

        // Makes an orig delegate of the hook's type (self first, then the arguments) that calls next.
        private static Delegate Wrap(Type origType, Action<object, object[]> next)
        {
            ParameterExpression[] parameters = origType.GetMethod("Invoke").GetParameters()
                .Select(parameter => Expression.Parameter(parameter.ParameterType)).ToArray();
            Expression args = Expression.NewArrayInit(typeof(object), parameters.Skip(1).Select(parameter => Expression.Convert(parameter, typeof(object))));
            Expression body = Expression.Invoke(Expression.Constant(next), Expression.Convert(parameters[0], typeof(object)), args);
            return Expression.Lambda(origType, body, parameters).Compile();
        }
    }
}
