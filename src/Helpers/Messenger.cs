/*
 * Delivers messages between parts of the application that do not know each other. Receivers
 * register an action for a message id; a notification calls every action registered for that id,
 * in registration order, on the notifying thread. Registration and notification may happen on any
 * thread: the lists are guarded by a lock and copied before the actions run.
 */
using System;
using System.Collections.Generic;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;

namespace SetACL_Studio.Helpers
{
    public class Messenger
    {
        readonly Dictionary<MessageIds, List<Action<object>>> _actions = new Dictionary<MessageIds, List<Action<object>>>();

        /// <summary>
        /// Registers an action that receives the parameter of each notification for the id.
        /// </summary>
        public void Register<T>(MessageIds message, Action<T> callback)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            Add(message, parameter => callback((T)parameter));
        }

        /// <summary>
        /// Registers an action for notifications that carry no parameter.
        /// </summary>
        public void Register(MessageIds message, Action callback)
        {
            if (callback == null)
                throw new ArgumentNullException("callback");

            Add(message, parameter => callback());
        }

        /// <summary>
        /// Calls every action registered for the id with the parameter.
        /// </summary>
        public void NotifyColleagues(MessageIds message, object parameter)
        {
            List<Action<object>> actions;
            lock (_actions)
            {
                if (!_actions.TryGetValue(message, out actions))
                    return;

                // A copy, so that an action may register further actions without breaking the loop.
                actions = new List<Action<object>>(actions);
            }

            foreach (var action in actions)
                action(parameter);
        }

        /// <summary>
        /// Calls every action registered for the id, without a parameter.
        /// </summary>
        public void NotifyColleagues(MessageIds message)
        {
            NotifyColleagues(message, null);
        }

        private void Add(MessageIds message, Action<object> action)
        {
            lock (_actions)
            {
                List<Action<object>> actions;
                if (!_actions.TryGetValue(message, out actions))
                {
                    actions = new List<Action<object>>();
                    _actions[message] = actions;
                }
                actions.Add(action);
            }
        }
    }
}
