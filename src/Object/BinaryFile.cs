using System;

namespace PELDEBEX.ServerCluster.Object
{
    /// <summary>
    /// A stored file, such as an appointment's comment.
    /// </summary>
    public class BinaryFile
    {
        public Guid Id { get; set; }
    }
}
