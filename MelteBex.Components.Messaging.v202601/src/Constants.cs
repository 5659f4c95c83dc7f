/*
 * Fixed pipe names and timings shared by the messaging classes; each timing getter builds a new
 * TimeSpan on every read.
 */
using System;
namespace MelteBex.Components.Messaging.v202601
{
    public static class Constants
    {
        public static readonly string Pipeline_Repository = @"RepositoryPipe";
        public static readonly string Pipeline_EAEvent = @"EAEventPipe";


        public static TimeSpan ShutdownTimeout
        {
            get
            {
                return TimeSpan.FromSeconds(3);
            }
        }

        /// <summary>
        /// PipeSender falls back to these 15 seconds when it is given a connect timeout of
        /// TimeSpan.Zero.
        /// </summary>
        public static TimeSpan Connectimeout
        {
            get
            {
                return TimeSpan.FromSeconds(15);
            }
        }

        /// <summary>
        /// Default join timeout of the parameterless RunInThreadAndJoin.
        /// </summary>
        public static TimeSpan MessageTimeout
        {
            get
            {
                return TimeSpan.FromSeconds(10);
            }
        }

        public static TimeSpan AddinCheckbackTime
        {
            get
            {
                return TimeSpan.FromSeconds(30);
            }
        }

        public static string AddinBackendResponse
        {
            get
            {
                return "Addin Backend started: ";
            }
        }
    }
}
