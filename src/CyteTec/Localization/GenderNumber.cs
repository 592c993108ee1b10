/*
 * Defines an enum of eight short tags, in declared order from zero.
 */
using UnityEngine;

namespace CyteTec.Localization {
    public enum GenderNumber { m,f,s,p,ms,mp,fs,fp }
}
