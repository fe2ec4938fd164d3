/*
 * Tracks a current state and the transitions allowed out of each state. Subclasses declare
 * transitions through the protected AddLink, one-way or both ways. Callers check transitions with
 * CanChangeTo and move with ChangeTo, which leaves the state alone for a move that isn't listed.
 */
using System;
using System.Collections.Generic;

namespace CALREFEN.Common
{
    public class SimpleStateMachine<TType> 
    {
        /// <summary>
        /// States with no outgoing links have no key here.
        /// </summary>
        private readonly IDictionary<TType, IList<TType>> _stateConnections;
        private TType _currentState;

        private SimpleStateMachine()
        {
            _stateConnections = new Dictionary<TType, IList<TType>>();
        }

        public SimpleStateMachine(TType startState)
            : this()
        {
            _currentState = startState;
        }

        public TType State
        {
            get { return _currentState; }
        }

        public bool CanChangeTo(TType newState)
        {
            // A missing key means no outgoing links, so this answers false instead of letting the
            // indexer throw.
            if (!_stateConnections.ContainsKey(_currentState))
            {
                return false;
            }
            return _stateConnections[_currentState].Contains(newState);
        }

        public bool CanChangeTo(TType currentState, TType newState)
        {
            if (!_stateConnections.ContainsKey(currentState))
            {
                return false;
            }
            return _stateConnections[currentState].Contains(newState);
        }

        public bool ChangeTo(TType newState)
        {
            var currentState = _currentState;
            
            // Moving to the state already held succeeds without any self-link.
            if (newState.Equals(currentState))
            {
                return true;
            }
            if (!CanChangeTo(currentState, newState))
            {
                return false;
            }
            _currentState = newState;
            return true;
        }
 
        private void AddLinkInternal(TType state1, TType state2)
        {
            IList<TType> states;
            if (_stateConnections.TryGetValue(state1, out states))
            {
                // Duplicate links are skipped so each target appears once per source.
                if (!states.Contains(state2))
                {
                    states.Add(state2);
                }
            }
            else
            {
                states = new List<TType>();
                states.Add(state2);
                _stateConnections.Add(state1, states);
            }

        }

        protected void AddLink(TType state1, TType state2, StateChange change = StateChange.TwoWay)
        {
            AddLinkInternal(state1, state2);
            // For example, AddLink(A, B) allows A to B and B to A; any other change value allows
            // only A to B.
            if (change == StateChange.TwoWay)
            {
                AddLinkInternal(state2, state1);
            }
        }
    }
}
