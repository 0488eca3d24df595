/*
 * Exposes list, fetch, upload and delete actions for audio files under the Media/{subtype} route,
 * each delegating to the file store base class. The overrides supply an audio validator and a 2 MB
 * size limit. Every action except GetFile carries [PmeAuthorize].
 */
using System.Web.Hosting;
using System.Web.Mvc;
using System.Web.UI;
using Applications.Web.Mvc;
using Applications.Web.Mvc.Filters;
using Framework.Common.Web;
using Framework.Interfaces.Security;

namespace Applications.Web.AlarmViewer.Controllers
{
    [RoutePrefix("Media/{subtype}")]
    public class MediaController : FileStoreControllerBase
    {
        protected override int MaximumFileSizeMegabytes => 2;

        /// <summary>
        /// Returns a new validator on each call.
        /// </summary>
        protected override IFileValidator GetFileValidator()
        {
            return new AudioFileValidator();
        }
        public MediaController() : base("Alarm Viewer Media") { }

        [HttpGet]
        [PmeAuthorize]
        [CompressFilter]
        [Route("")]
        public override ActionResult ListFiles()
        {
            return base.ListFiles();
        }

        [HttpGet]
        [Route("{name}")]
        [OutputCache(VaryByParam = "type;name", Duration = 0, Location = OutputCacheLocation.Client)]
        public override ActionResult GetFile(string name)
        {
            return base.GetFile(name);
        }

        [HttpPost]
        [PmeAuthorize]
        [Route("")]
        public override ActionResult UploadFile()
        {
            return base.UploadFile();
        }

        [HttpDelete]
        [PmeAuthorize]
        [Route("{name}")]
        public override ActionResult Delete(string name)
        {
            return base.Delete(name);
        }
    }
}
