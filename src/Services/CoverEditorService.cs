/*
 * Writes or removes the embedded front cover of an audio file without editing it in place. The
 * file is copied to a temporary sibling, the copy is tagged with TagLib, reopened to confirm the
 * change was kept, and only then swapped over the original with File.Replace. Any exception before
 * the swap leaves the original file untouched, and the finally block removes the temporary copy if
 * it still exists.
 */
using System.IO;
using TagLib;
using File = System.IO.File;

namespace music.Services;

public sealed class CoverEditorService
{
    public Task WriteEmbeddedAsync(string audioPath, string? imagePath) =>
        Task.Run(() =>
        {
            if (!File.Exists(audioPath))
                throw new FileNotFoundException("音乐文件不存在。", audioPath);
            // The copy sits in the same folder and keeps the original extension, because
            // TagLib.File.Create picks its format handler from the extension.
            var temporaryPath = Path.Combine(Path.GetDirectoryName(audioPath)!, ".qingyin-" + Guid.NewGuid().ToString("N") + Path.GetExtension(audioPath));
            // File.Replace moves the original to this name and nothing here deletes it, so each
            // successful write leaves a backup beside the audio file.
            var backupPath = audioPath + ".cover-backup-" + DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N");
            try
            {
                // Size and write time are captured before copying so that a change made by another
                // program during the edit can be detected before the swap.
                var sourceInfo = new FileInfo(audioPath);
                var sourceLength = sourceInfo.Length;
                var sourceTimestamp = sourceInfo.LastWriteTimeUtc;
                File.Copy(audioPath, temporaryPath);
                using (var file = TagLib.File.Create(temporaryPath))
                {
                    // A null image path means clear every picture rather than add one.
                    if (imagePath is null)
                        file.Tag.Pictures = Array.Empty<IPicture>();
                    else
                    {
                        // Images larger than 20 × 1024 × 1024 = 20,971,520 bytes, or ones the
                        // cover loader cannot decode, are rejected before anything is saved.
                        if (new FileInfo(imagePath).Length > 20 * 1024 * 1024)
                            throw new InvalidDataException("图片超过 20 MB。");
                        if (MediaLibraryService.LoadCover(imagePath) is null)
                            throw new InvalidDataException("图片无法读取。");
                        var picture = new Picture(imagePath) { Type = PictureType.FrontCover, Description = "专辑封面" };
                        file.Tag.Pictures = new IPicture[] { picture };
                    }
                    file.Save();
                }

                // Reopening the saved copy catches formats where the picture assignment is
                // accepted but not persisted; throwing here still precedes any change to the
                // original.
                using (var verification = TagLib.File.Create(temporaryPath))
                {
                    if (imagePath is not null && verification.Tag.Pictures.Length == 0)
                        throw new InvalidDataException("此文件格式未保存封面，原文件未修改。");
                    if (imagePath is null && verification.Tag.Pictures.Length > 0)
                        throw new InvalidDataException("此文件格式无法删除封面，原文件未修改。");
                }

                var latest = new FileInfo(audioPath);
                if (latest.Length != sourceLength || latest.LastWriteTimeUtc != sourceTimestamp)
                    throw new IOException("音乐文件已被其他程序修改，已取消封面写入。");

                // The last argument is ignoreMetadataErrors, so failing to carry attributes or
                // access rules over to the replaced file does not abort the swap.
                File.Replace(temporaryPath, audioPath, backupPath, true);
            }
            finally
            {
                if (File.Exists(temporaryPath)) File.Delete(temporaryPath);
            }
        });
}
