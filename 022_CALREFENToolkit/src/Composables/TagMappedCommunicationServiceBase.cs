/*
 * Base for a communication service that keeps the registered tags in a name-keyed dictionary.
 * Every public tag operation locks that dictionary, checks the name, and passes the tag to an
 * abstract On* hook implemented by the concrete transport. The hooks therefore run while holding
 * the lock, and failures surface as LocalizableException. Open and Close simply forward to their
 * hooks without taking the lock.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Toolkit.Interfaces;
using ExceptionExtensions = CALREFEN.Common.Extensions.ExceptionExtensions;

namespace CALREFEN.Toolkit.Composables
{
    public abstract class TagMappedCommunicationServiceBase : ITagMappedCommunicationService
    {
        #region Fields
        public event PropertyChangedEventHandler? PropertyChanged;
        #endregion

        #region Public Methods

        /// <summary>
        /// A duplicate name returns the already registered tag without calling OnRegisterTag, so
        /// the type and writability passed on the second call are ignored. The new tag is added
        /// before the hook runs, so the hook can find it in Tags. If the hook throws, the entry is
        /// removed again, leaving only tags the hook accepted.
        /// </summary>
        public TagMappedCommunicationTag RegisterTag<T>(string tagName, bool isWriteable)
        {
            lock (Tags)
            {
                var tag = new TagMappedCommunicationTag(null, tagName, typeof(T), isWriteable);
                try
                {
                    if (Tags.ContainsKey(tagName))
                    {
                        return Tags[tagName];
                    }

                    Tags.Add(tagName, tag);
                    OnRegisterTag<T>(tag);
                }
                catch (Exception ex)
                {
                    // The tag could not be registered so remove it
                    if (Tags.ContainsKey(tagName))
                    {
                        Tags.Remove(tagName);
                    }

                    throw new LocalizableException(ex, "ERR_REGISTER_TAG {0}", ExceptionExtensions.GetWellFormatedExceptionTree(ex));
                }

                return tag;
            }
        }

        /// <summary>
        /// OnUnregisterTag is called even when the name was never registered, so hooks must handle
        /// unknown names. Failures use the same message key as registration.
        /// </summary>
        public void UnregisterTag(string tagName)
        {
            lock (Tags)
            {
                try
                {
                    if (Tags.ContainsKey(tagName))
                    {
                        Tags.Remove(tagName);
                    }

                    OnUnregisterTag(tagName);
                }
                catch (Exception ex)
                {
                    throw new LocalizableException(ex, "ERR_REGISTER_TAG {0}", ExceptionExtensions.GetWellFormatedExceptionTree(ex));
                }
            }
        }

        /// <summary>
        /// An unknown name throws ArgumentException inside the try, so callers receive it wrapped
        /// in a LocalizableException together with the tag name. Holding the lock during OnReadTag
        /// serializes reads against writes and registration.
        /// </summary>
        public T Read<T>(string tagName, bool refresh)
        {
            try
            {
                lock (Tags)
                {
                    if (!Tags.TryGetValue(tagName, out var tag))
                    {
                        throw new ArgumentException($"Tag '{tagName}' does not exist!");
                    }

                    return OnReadTag<T>(tag, refresh);
                }
            }
            catch (Exception ex)
            {
                throw new LocalizableException(ex, "ERR_READ_TAG {0} {1}", tagName, ExceptionExtensions.GetWellFormatedExceptionTree(ex));
            }
        }

        /// <summary>
        /// Same lookup and locking as Read. Here the LocalizableException gets the formatted
        /// exception tree as a message argument rather than the exception itself as inner
        /// exception.
        /// </summary>
        public void Write(string tagName, object value)
        {
            try
            {
                lock (Tags)
                {
                    if (!Tags.TryGetValue(tagName, out var tag))
                    {
                        throw new ArgumentException($"Tag '{tagName}' does not exist!");
                    }

                    OnWriteTag(tag, value);
                }
            }
            catch (Exception ex)
            {
                throw new LocalizableException("ERR_WRITE_TAG {0} {1}", tagName, ExceptionExtensions.GetWellFormatedExceptionTree(ex));
            }
        }

        /// <summary>
        /// No lock is taken here, so the open and close hooks handle their own synchronization with
        /// tag operations.
        /// </summary>
        public void Open()
        {
            OnOpen();
        }

        public void Close()
        {
            OnClose();
        }
        #endregion

        #region Abstract Methods

        /// <summary>
        /// Reads the tag while it is enclosed in a lock.
        /// </summary>
        protected abstract T OnReadTag<T>(TagMappedCommunicationTag tag, bool refresh);

        /// <summary>
        /// Writes to the tag while it is enclosed in a lock.
        /// </summary>
        protected abstract void OnWriteTag(TagMappedCommunicationTag tag, object value);

        protected abstract void OnOpen();
        protected abstract void OnClose();
        protected abstract void OnRegisterTag<T>(TagMappedCommunicationTag tag);
        protected abstract void OnUnregisterTag(string tagName);

        #endregion

        #region Protected Fields

        /// <summary>
        /// This tag list must be accessed in a lock.
        /// </summary>
        protected Dictionary<string, TagMappedCommunicationTag> Tags { get; } = new();
        #endregion

        #region Protected Methods

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
