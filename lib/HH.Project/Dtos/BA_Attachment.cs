/*
 * SqlSugar entity describing one stored file by name, path, type, source and size, with a
 * database-generated Id.
 */
using System;
using SqlSugar;

namespace HH.Project.Dtos
{
    /// <summary>附件</summary>
    public class BA_Attachment
    {
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public decimal Id { get; set; }
        public string CodeBusinessType { get; set; }
        public Guid FileHash { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Non-nullable decimal, so an unset size is stored as 0.
        /// </summary>
        public decimal FileSize { get; set; }
        public string FileSource { get; set; }
        public string FileType { get; set; }
        /// <summary>
        /// SourceId is a string, not a decimal like the Id columns.
        /// </summary>
        public string SourceId { get; set; }
    }
}
