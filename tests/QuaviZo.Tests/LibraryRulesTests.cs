using Newtonsoft.Json;
using PriraTor.Connectors.FentaRen.QuaviZo.Library;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Errors;
using PriraTor.Connectors.FentaRen.QuaviZo.Library.Models.Read;
using Xunit;

namespace QuaviZo.Tests
{
    public class LibraryRulesTests
    {
        [Theory]
        [InlineData("{\"message\":\"42\"}", typeof(PostResponse))]
        [InlineData("{\"status\":\"\",\"message\":\"42\"}", typeof(PostResponse))]
        [InlineData("{\"status\":\"404\",\"message\":\"gone\"}", typeof(OtherError))]
        public void MessageHolderConverter_chooses_by_status(string json, System.Type expected)
        {
            var holder = JsonConvert.DeserializeObject<IMessageHolder>(json, new MessageHolderConverter());
            Assert.IsType(expected, holder);
        }

        [Fact]
        public void ClientResult_Error_of_a_result_keeps_its_success()
        {
            Assert.False(ClientResult<int>.Error(ClientResult.Error("bad")).Success);
            Assert.Equal("bad", ClientResult<int>.Error(ClientResult.Error("bad")).ErrorMessage);
            Assert.True(ClientResult.Error(ClientResult.Ok()).Success);
        }
    }
}
