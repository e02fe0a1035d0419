/*
 * Copies files, each given by its full source path, into one destination folder, and runs the copy
 * loop on a thread-pool thread so that AsFileCopy can be awaited.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web;
using AdminStudio.Data;
using AMSBusinessLayer;


namespace WFM.DataService
{
    public class ARPackageFileHandler 
    {

        public async Task<int> AsFileCopy(IEnumerable<string> fileFromUncPath)
        {
            var int1 = await Task.Run(() => Allocate(fileFromUncPath));            
            return int1;

        }

        private static async Task<int> Allocate(IEnumerable<string> fileFromUncPath)
        {
            var ret = 0;
            var destinationPath = GetDestinationFolder();

            foreach (var sourcePath in fileFromUncPath)
            {
                // Each file keeps its own name in the destination. File.Copy does not overwrite,
                // so an existing target throws, ends the loop and leaves earlier copies in place.
                File.Copy(sourcePath, Path.Combine(destinationPath, Path.GetFileName(sourcePath)));
            }
            
            return ret;
        }

        private static string GetDestinationFolder()
        {
            return string.Empty;
        }
    }
}
