/*
 * Window that shows one banner picked by weighted random choice from BannerRouter.banners, reports
 * a SHOWB event for it and initialises the banner button with it. OnOpen makes the pick, and if
 * there are no banners or no pick it closes all windows and quits the application. It then
 * subscribes to BannerRouter.Updated so that each update makes a new pick, and OnClose
 * unsubscribes. The window closes when the application resumes from pause.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.BannerRouter
{
    public class BannerRouterWindow : WindowBase
    {
        public int maxBannersCount = 6;
        private List<LoadedFile> banners;
        public BannerButton bannerButton;
        protected LoadedFile myFile;

        #region init

        protected override void Awake()
        {
            base.Awake();
        }

        #endregion init

        #region banners

        private LoadedFile RandomFile
        {
            get
            {
                // Each file's PERCENT is added to a running total until the total reaches a roll
                // in 0..99; with percents 30 and 50 and a roll of 40, the second file is chosen.
                // If the total never reaches the roll, the file with the highest PERCENT is
                // returned, and an empty list gives null.
                int random = Random.Range(0, 100);
                int percent = 0;
                LoadedFile biggestBanner = null;
                foreach (LoadedFile file in banners)
                {
                    int filePercent = file.GetIntValue(FileParam.PERCENT);
                    if (biggestBanner == null || filePercent > biggestBanner.GetIntValue(FileParam.PERCENT))
                        biggestBanner = file;

                    percent += filePercent;
                    if (percent >= random)
                        return file;
                }
                return biggestBanner;
            }
        }

        private void UpdateBanners(bool hasNew)
        {
            banners = SDK.BannerRouter.BannerRouter.banners;
            if (banners == null)
                return;

            myFile = RandomFile;
            if (myFile == null)
                return;
            
            SDK.BannerRouter.BannerRouter.SetEvent(SDK.BannerRouter.RouterEvent.SHOWB, myFile.check);
            bannerButton.init(myFile);
        }

        public override void OnOpen()
        {
            base.OnOpen();
            UpdateBanners(true);
            if (banners == null || myFile == null)
            {
                GUIManager.Instance.CloseAllWindows(false);  
                NativeTools.QuitApplication();
            }

            SDK.BannerRouter.BannerRouter.Updated += UpdateBanners;
        }

        private void OnApplicationPause(bool p)
        {
            if (!p)
                Close(false);
        }

        public override void OnClose()
        {
            base.OnClose();
            SDK.BannerRouter.BannerRouter.Updated -= UpdateBanners;
        }

        #endregion banners
    }
}
