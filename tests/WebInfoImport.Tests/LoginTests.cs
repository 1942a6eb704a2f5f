/*
 * Drives the HousePost login against the shared portal server. A wrong password reports the
 * portal's message, and a right one lands on the back-office page. An account that needs an image
 * code is asked for it through UserInputImageCode and finishes through InputImageCodeCallback. The
 * constructor reads Server so that the server and proxy are up before any post object exists.
 */
using System.Drawing;
using HouseClient.WebInfoExtracter;
using HousePost;
using Xunit;

namespace WebInfoImport.Tests
{
    [Collection("Shared portal state")]
    public class LoginTests
    {
        public LoginTests()
        {
            Portal.Server.ToString();
        }

        [Fact]
        public void RightPasswordEntersTheBackOfficeAndWrongOneGetsThePortalsMessage()
        {
            HousePostBase housePost = HousePostBaseManager.CreateManager.Create("anjuke");
            string message = null;
            bool? result = null;
            // The callback runs before Login returns, so result can be checked straight away.
            housePost.Login("ajk_agent", "wrong", (ok, msg) => { result = ok; message = msg; });
            Assert.False(result);
            Assert.Equal("用户名或密码错误", message);

            housePost.Login("ajk_agent", "ajk123", (ok, msg) => result = ok);
            Assert.True(result);
            Assert.Equal("http://my.anjuke.com/manage/home", housePost.PostHelper.Url);
        }

        [Fact]
        public void AccountThatNeedsACodeIsAskedForItAndAWrongCodeIsSpent()
        {
            HousePostBase housePost = HousePostBaseManager.CreateManager.Create("soufun");
            InputImageCodeArgs asked = null;
            bool? result = null;
            string message = null;
            housePost.UserInputImageCode = (args) => asked = args;
            housePost.Login("sf_agent", "sf123", (ok, msg) => result = ok);
            // Still null: the login is waiting for the code and has not called back yet.
            Assert.Null(result);
            Assert.Same(housePost, asked.HousePost);
            Assert.Equal(new Size(80, 30), asked.Img.Size);
            // LastImageCode is the code the server issued for the image just handed over.
            string firstCode = Portal.Server.LastImageCode;

            asked.HousePost.InputImageCodeCallback("0", (ok, msg) => { result = ok; message = msg; });
            Assert.False(result);
            Assert.Equal("验证码错误", message);
            // Even the code that was right fails here: the wrong attempt used up the image, so a
            // new one has to be fetched.
            asked.HousePost.InputImageCodeCallback(firstCode, (ok, msg) => { result = ok; message = msg; });
            Assert.False(result);

            // ReGetImageCode fetches a new image, and the server's new LastImageCode then
            // completes the login.
            asked.HousePost.ReGetImageCode();
            asked.HousePost.InputImageCodeCallback(Portal.Server.LastImageCode, (ok, msg) => result = ok);
            Assert.True(result);
            Assert.Equal("http://agent.soufun.com/magent/main.aspx", housePost.PostHelper.Url);
        }
    }
}
