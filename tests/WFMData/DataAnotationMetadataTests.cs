using System.Linq;
using System.Web.Mvc;
using WFM.CommonHelper.DataAnotation;
using WFM.Data.ViewModels;
using Xunit;

namespace WFM.Tests.WFMData
{
    /// <summary>005's model attributes as 006's grid and field helpers read them: through MVC's model metadata.</summary>
    public class DataAnotationMetadataTests
    {
        [Fact]
        public void LinkInternalAndRowKeyArePublishedToModelMetadata()
        {
            var columns = new DataAnnotationsModelMetadataProvider()
                .GetMetadataForProperties(null, typeof(DeploymentSiteList))
                .ToDictionary(m => m.PropertyName);

            var link = columns["ContainerName"].AdditionalValues;
            Assert.Equal("Edit", link[LinkAttribute.MetadataKey_LinkAction]);
            Assert.Equal("DeploymentSite", link[LinkAttribute.MetadataKey_LinkController]);
            Assert.Equal("DeploymentSiteId", link[LinkAttribute.MetadataKey_LinkIDField]);
            Assert.Equal(false, link[LinkAttribute.MetadataKey_LinkIndicateOrigin]);

            var id = columns["DeploymentSiteId"].AdditionalValues;
            Assert.True(id.ContainsKey(InternalFieldAttribute.MetadataKey_Internal));
            Assert.Equal("ContainerGuid", id[DataRowKeyAttribute.MetadataKey_DataRowKey]);
            Assert.False(id.ContainsKey(LinkAttribute.MetadataKey_LinkAction));

            Assert.Empty(columns["CompanyName"].AdditionalValues);
        }
    }
}
