// Stand-in for Visual Studio's automation objects: each EnvDTE interface the wizard holds is a transparent proxy that
// forwards every call by name to a plain class, so the plain classes carry only the members the code calls.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace VSStandIn
{
    public sealed class Forwarder : RealProxy, IRemotingTypeInfo
    {
        static readonly ConditionalWeakTable<object, Dictionary<Type, object>> proxies = new ConditionalWeakTable<object, Dictionary<Type, object>>();
        readonly Type face;
        public readonly object Target;

        Forwarder(Type face, object target) : base(face)
        {
            this.face = face;
            Target = target;
        }

        /// <summary>The one proxy of the given interface for target (the same object every time, so == works).</summary>
        public static T Wrap<T>(object target)
        {
            return (T)Wrap(typeof(T), target);
        }

        public static object Wrap(Type face, object target)
        {
            if (target == null || face.IsInstanceOfType(target))
                return target;
            Dictionary<Type, object> map = proxies.GetOrCreateValue(target);
            object proxy;
            if (!map.TryGetValue(face, out proxy))
                map[face] = proxy = new Forwarder(face, target).GetTransparentProxy();
            return proxy;
        }

        /// <summary>The plain object behind a proxy (or the object itself).</summary>
        public static object Unwrap(object o)
        {
            if (o != null && RemotingServices.IsTransparentProxy(o))
            {
                Forwarder f = RemotingServices.GetRealProxy(o) as Forwarder;
                if (f != null)
                    return f.Target;
            }
            return o;
        }

        public string TypeName
        {
            get { return face.FullName; }
            set { }
        }

        public bool CanCastTo(Type t, object o)
        {
            return t.IsAssignableFrom(face) || face.IsAssignableFrom(t);
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            MethodInfo target = null;
            foreach (MethodInfo m in Target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                if (m.Name == call.MethodName && m.GetParameters().Length == args.Length)
                    target = m;
            if (target == null)
                return new ReturnMessage(new NotImplementedException("Visual Studio stand-in: " + face.Name + "." + call.MethodName), call);
            for (int i = 0; i < args.Length; i++)
                args[i] = Unwrap(args[i]);
            try
            {
                object ret = target.Invoke(Target, args);
                Type rt = ((MethodInfo)call.MethodBase).ReturnType;
                if (rt.IsInterface)
                    ret = Wrap(rt, ret);
                return new ReturnMessage(ret, args, args.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException ex)
            {
                return new ReturnMessage(ex.InnerException, call);
            }
        }
    }
}
