using System;

namespace ZentaTor.BriraTia.Utils.Discriminator
{
    /// <summary>
    /// Callback that receives a single string update.
    /// </summary>
    public delegate void StringDiscriminatorUpdate(String update);
}
