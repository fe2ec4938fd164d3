/*
 * An Exception subtype with the three usual constructors and no members of its own, so callers can
 * catch it by type.
 */
using System;

namespace EvraFen.Database {
    public class DatabaseItemNotFoundException : Exception {
        public DatabaseItemNotFoundException() : base() { }

        public DatabaseItemNotFoundException(string message) : base( message ) { }

        public DatabaseItemNotFoundException(string message, Exception baseException)
        : base( message, baseException ) { }
    }
}
