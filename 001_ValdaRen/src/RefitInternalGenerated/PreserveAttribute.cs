/*
 * Marker attribute with no behaviour of its own; it only carries two boolean flags, AllMembers and
 * Conditional, which other code can read from the marked item.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Refit;
using Newtonsoft.Json;

namespace RefitInternalGenerated
{
    using global::System;
    using global::System.Net.Http;

    
    /// <summary>
    /// The target list covers types, constructors, methods, properties, fields, events and
    /// delegates, but not assemblies, modules, parameters or return values.
    /// </summary>
    [global::System.AttributeUsage(
        global::System.AttributeTargets.Class | 
        global::System.AttributeTargets.Struct | 
        global::System.AttributeTargets.Enum | 
        global::System.AttributeTargets.Constructor | 
        global::System.AttributeTargets.Method | 
        global::System.AttributeTargets.Property | 
        global::System.AttributeTargets.Field | 
        global::System.AttributeTargets.Event | 
        global::System.AttributeTargets.Interface | 
        global::System.AttributeTargets.Delegate)]
    sealed class PreserveAttribute : global::System.Attribute
    {
        // Fields
        public bool AllMembers;

        /// <summary>
        /// Defaults to false like AllMembers, since neither field is given a value here.
        /// </summary>
        public bool Conditional;
    }
}
