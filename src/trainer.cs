/*
 * Declares the two interface languages and the release repository identifier as a compile-time
 * constant in owner/name form.
 * Beside it stands the public half of the key that signs release manifests.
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

        internal const String PublicKey = "<RSAKeyValue><Modulus>yFnLXaErYxeJYalnWKrMPZucktCNXyvHcTsEvcZ+eUuId1MAABhXgNq6JRmiwDTjgTk5qV34AhnJQPJ57ez9GwULm/2D83vl5KMVdJeqyADjfNSxBrjtEiXeIw58w2noZnEgZz90LUG+XEcGRet0Qc/mcTaikWHi785eS7XjQzFW8KU1/+6+BwhcduNJIGuCYRHb1CRst9NK5TWnmoWB5nceN1e3vHCBGLClL/m8m7zPHUTmIWUmwH1Tksuk7BwQG5tg0ywq22TeovatyoJdXx71Xid5XiQU4OrK2LV1P8Oirh97Ou211COnWg2joynR/GaCn6Ws0e4cAZ6Tk0kwSQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    }
}
