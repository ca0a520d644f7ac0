/*
 * Declares the two interface languages and the release repository identifier as a compile-time
 * constant in owner/name form.
 */
using global::System;
using global::System.Collections.Concurrent;
using global::System.Collections.Generic;
using global::System.Collections.Specialized;
using global::System.Diagnostics;
using global::System.Drawing;
using global::System.Globalization;
using global::System.IO;
using global::System.Linq;
using global::System.Net;
using global::System.Reflection;
using global::System.Runtime.InteropServices;
using global::System.Security.Cryptography;
using global::System.Text;
using global::System.Text.RegularExpressions;
using global::System.Threading;
using global::System.Threading.Tasks;
using global::System.Web.Script.Serialization;
using global::System.Windows.Forms;
namespace MMORPGTycoon2LiveTrainer
{

    internal enum TrainerLanguage
    {
        German,
        English
    }

    static class UpdaterConfig
    {
        /// <summary>
        /// The self-test passes this same owner/name string as a literal, so changing this constant
        /// does not change what the test expects.
        /// </summary>
        internal const String Repository = "Jalvirex-Network/trainer";
    }
}
