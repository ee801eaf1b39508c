// Stand-in for UnityEngine.Gradient (a colour gradient that themes hold and particle colours take; nothing evaluates it).
using System;

namespace UnityEngine {
    [Serializable]
    public class Gradient { }
}
