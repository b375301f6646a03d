/*
 * Routes messages to handlers registered per message type, keeping instance handlers through weak
 * references so the messenger alone does not keep their owners reachable. Register files a
 * WeakAction under its type argument T. Send looks up the list for its own T and asks each entry
 * to run. An entry skips the call when the message is not a T or, for an instance handler, when it
 * is no longer alive or its delegate target is gone. Unregister removes entries whose current
 * recipient is the given object, either across all types or under one type. All paths share the
 * single actions dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Calteto.Repository;

namespace Calteto.Tools
{
    public class TMessenger : IHaveLocator
    {
        public ILocator Locator { get; private set;}
        /// <summary>
        /// Keyed by the exact type argument given to Register or Send, so a handler registered for
        /// a base type is not reached by a Send whose T is a derived type.
        /// </summary>
        Dictionary<Type, List<IWeakAction>> actions = new Dictionary<Type, List<IWeakAction>>();
        public TMessenger(ILocator loc)
        {
            this.Locator = loc;
        }

        public void Register<T>(object recipient, Action<T> receiveMessage)
            where T : class
        {
            List<IWeakAction> actionList = GetList<T>();
            WeakAction<T> weakAction = new WeakAction<T>(recipient, receiveMessage);
            actionList.Add(weakAction);
        }

        /// <summary>
        /// Send and Unregister&lt;T&gt; also come through here, so merely sending or unregistering
        /// a new type leaves an empty list stored for it.
        /// </summary>
        List<IWeakAction> GetList<T>()
        {
            if (actions.ContainsKey(typeof(T)))
            {
                return actions[typeof(T)];
            }
            List<IWeakAction> list = new List<IWeakAction>();
            actions.Add(typeof(T), list);
            return list;
        }

        public void Send<T>(T msg)
        {
            // T is the compile-time type of the argument at the call site, not the runtime type of
            // msg.
            List<IWeakAction> actionList = GetList<T>();
            foreach (IWeakAction action in actionList)
            {
                action.Execute(msg);
            }
        }

        public void Unregister(object recipient)
        {
            foreach(var typeAndActions in actions.ToList())
            {
                List<IWeakAction> list = typeAndActions.Value;
                // Matches are copied out with ToList before removal, because removing from list
                // while enumerating it directly would throw. The comparison is by reference, and
                // entries whose weak targets were collected report a null Recipient.
                foreach (IWeakAction action in list.Where(e => e.Recipient == recipient).ToList())
                {
                    list.Remove(action);
                }
            }
        }

        public void Unregister<T>(object recipient)
        {
            List<IWeakAction> actionList = GetList<T>();
            foreach (IWeakAction action in actionList.Where(e => e.Recipient == recipient).ToList())
            {
                actionList.Remove(action);
            }
        }

        public void SetLocator(ILocator locator)
        {
            Locator = locator;
        }
    }

    public class WeakAction<T> : IWeakAction where T : class
    {
        private MethodInfo Method;

        private WeakReference ActionReference;

        private WeakReference Reference;

        private Action<T> _staticAction;
        public WeakAction(object target, Action<T> action)
        {
            // A static method has no instance to track, so the delegate is held strongly and the
            // optional target alone decides lifetime.
            if (action.GetMethodInfo().IsStatic)
            {
                _staticAction = action;

                if (target != null)
                {
                    // keeps a reference to the target to control the static action lifetime
                    Reference = new WeakReference(target);
                }
            }
            else
            {
                // Only the MethodInfo and weak references are stored, so this entry does not keep
                // action.Target or the recipient reachable.
                this.Method = action.GetMethodInfo();
                ActionReference = new WeakReference(action.Target);
                Reference = new WeakReference(target);
            }
        }

        public object Recipient
        {
            get
            {
                // Falls back to the delegate target, so Register(null, obj.Handle) yields obj here
                // and Unregister(obj) still finds it.
                return Reference?.Target ?? ActionReference?.Target;
            }
        }

        public void Execute(object message)
        {
            if (_staticAction != null && message is T)
            {
                _staticAction((T)message);
                return;
            }
            // Read once into a local so the target stays reachable between the null check and
            // Invoke.
            object actionTarget = ActionTarget;
            if (message is T && IsAlive && Method != null && ActionReference != null && actionTarget != null)
            {
                Method.Invoke(actionTarget, new[] { message });
            }
        }

        protected object ActionTarget
        {
            get
            {
                return (this.ActionReference == null ? null : this.ActionReference.Target);
            }
        }

        public virtual bool IsAlive
        {
            get
            {
                // Static handler: alive while its target lives, or always when it has none.
                // Instance handler: alive while the recipient reference lives.
                if (_staticAction == null && Reference == null)
                {
                    return false;
                }

                if (_staticAction != null)
                {
                    if (Reference != null)
                    {
                        return Reference.IsAlive;
                    }
                    return true;
                }

                if (Reference != null)
                {
                    return Reference.IsAlive;
                }

                return ActionReference != null && ActionReference.IsAlive;
            }
        }
     }
}
