/*
 * Defines combinable bit flags that select which game data sections a snapshot covers.
 */
using System;
using System.Collections.Concurrent;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace MMORPGTycoon2LiveTrainer
{
    [FlagsAttribute]
    internal enum WhiskerwoodSnapshotSections
    {
        None = 0,
        Agents = 1,
        Resources = 2,
        Construction = 4,
        Research = 8,
        Expectations = 16,
        World = 32,
        /// <summary>
        /// Each member is a distinct power of two, so All equals 63.
        /// </summary>
        All = Agents | Resources | Construction | Research | Expectations | World
    }
}
