/*
 * Builds the ActionBase subclass that matches a facility. The static constructor fills a table
 * once, mapping each supported facility type to a small constructor wrapper. CreateAction looks up
 * the exact runtime type of the pair's facility and calls the matching wrapper. Any facility type
 * not in the table gets a VoidAction instead.
 */
namespace ZentaTor.BriraTia.UI.Presenters.Contacts.Actions {
	using LANCTE.Telephony;
	using Host;
	using System;
    using System.Collections.Generic;
    using Outlook.Email;
    using Outlook.Scheduler;
    using Skype.Telephony;
    using Skype.IM;
    using MSN.IM;
    using MSN.Telephony;
    using Model.Facilities;

    public class ActionFactory {
        /// <summary>
        /// Keyed by exact runtime Type, with seven entries. Dictionary.Add throws on a duplicate
        /// key, so each facility type can be registered only once.
        /// </summary>
        private static Dictionary<Type, ActionConstructor> _actionConstructors;
        /// <summary>
        /// Runs once, before the first use of the class, so CreateAction always sees the filled
        /// table.
        /// </summary>
        static ActionFactory() {
            _actionConstructors = new Dictionary<Type, ActionConstructor>();
            _actionConstructors.Add(typeof(LANCTETelephonyFacility), _constructMakeLANCTECallAction);
            _actionConstructors.Add(typeof(SkypeTelephony), _constructMakeSkypeCallAction);
            _actionConstructors.Add(typeof(SkypeInstantMessaging), _constructMakeSkypeIMAction);
            _actionConstructors.Add(typeof(MSNTelephony), _constructMakeMSNCallAction);
            _actionConstructors.Add(typeof(MSNInstantMessaging), _constructMakeMSNIMAction);
            _actionConstructors.Add(typeof(OutlookEmail), _constructMakeOutlookEmailAction);
            _actionConstructors.Add(typeof(OutlookScheduler), _constructMakeOutlookScheduleAction);
        }

        /// <summary>
        /// Each wrapper has the ActionConstructor shape and only forwards the pair to the matching
        /// action's constructor.
        /// </summary>
        private static ActionBase _constructMakeLANCTECallAction(ModelActionPair action_pair) {
			return new MakeLANCTECallAction(action_pair);
		}

        private static ActionBase _constructMakeSkypeCallAction(ModelActionPair action_pair) {
            return new MakeSkypeCallAction(action_pair);
        }

        private static ActionBase _constructMakeSkypeIMAction(ModelActionPair actionPair) {
            return new MakeSkypeIMAction(actionPair);
        }

        private static ActionBase _constructMakeMSNCallAction(ModelActionPair actionPair) {
            return new MakeMSNCallAction(actionPair);
        }

        private static ActionBase _constructMakeMSNIMAction(ModelActionPair actionPair) {
            return new MakeMSNIMAction(actionPair);
        }

        private static ActionBase _constructMakeOutlookEmailAction(ModelActionPair actionPair) {
            return new MakeOutlookEmailAction(actionPair);
        }

        private static ActionBase _constructMakeOutlookScheduleAction(ModelActionPair actionPair) {
            return new MakeOutlookScheduleAction(actionPair);
        }

        public static ActionBase CreateAction(ModelActionPair action_pair) {
            ActionBase result = null;
            // The lookup uses GetType rather than an "is" test, so a subclass of a registered
            // facility type does not match and falls through to VoidAction. For example, an
            // OutlookEmail facility gives a MakeOutlookEmailAction. A null Facility throws here,
            // before any ActionBase constructor check is reached.
            if (_actionConstructors.ContainsKey(action_pair.Facility.GetType())) {
                result = _actionConstructors[action_pair.Facility.GetType()](action_pair);
            } else {
                // Fallback for unregistered types, so CreateAction never returns null.
                result = new VoidAction(action_pair);
            }
            return result;
        }
    }
}
