/*
 * Describes a partly sent upload. Progress is the only settable member, so it can be advanced in
 * place.
 */
using System;

namespace Mellera.OnlineBackup.Common.Entities
{
    public interface IResumableUpload
    {
        int Id { get; }
        string FullPath { get; }
        long Progress { get; set; }
        Uri UploadUri { get; }
        DateTime ModifyDate { get; }
    }
}
