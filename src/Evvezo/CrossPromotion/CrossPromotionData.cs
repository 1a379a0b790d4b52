/*
 * Plain data classes for cross-promotion, holding no logic. InHouseCrossData is the downloaded
 * config: a list of CrossElement apps, each with CrossElementVariant entries that carry their own
 * roll_out and their image, video and store links. DataInstalled and DataInstalledResponse are the
 * install report and its reply. DataInterract describes an interaction: a CBInteract with its
 * CBInteractDetail, plus two DataInterractElement records, each with a DataInterractElementInfo,
 * for the app it came from and the app it points to. AdsStatus and CRAds are the states and
 * sources the cross-promotion code switches on.
 */
using System.Collections.Generic;

namespace Evvezo.CrossPromotion
{
    public enum AdsStatus
    {
        Background,
        CallShowAds,
        FinishAds
    }

    public enum CRAds
    {
        None,
        InHouse,
        Chartboost,
        /// <summary>
        /// BannerCrossAds is an alias with the same value as InHouse, so the two compare equal and
        /// can't be separate cases in one switch.
        /// </summary>
        BannerCrossAds = InHouse
    }

    /// <summary>
    /// The cross-promotion config, fields named as its JSON names them.
    /// </summary>
    public class InHouseCrossData
    {
        public int index_update;
        /// <summary>
        /// An int here, while each variant's roll_out is a float.
        /// </summary>
        public int roll_out;
        public string type;
        public string caps_type;
        public int caps;
        public int loading_type;
        public float time_wait_ads;
        public float time_wait_video;
        public float screen_ratio;
        public float video_screen_ratio;
        public bool loop_video;
        public bool is_auto_close;
        public string server_link;
        public CrossElement[] cross_items;
    }

    public class CrossElement
    {
        public string bundle_id;
        public string app_name;
        public CrossElementVariant[] variants;
    }

    public class CrossElementVariant
    {
        public float roll_out;
        public string image_link;
        public string video_link;
        public string app_link;
        public string market_link;
    }

    public class DataInstalled
    {
        public string adsID;
        public string bundleID;
        public string OS;
    }

    public class DataInstalledResponse
    {
        public int resultCode;
        public List<string> dataReturn;
    }

    public class DataInterract
    {
        public string adsID;
        public CBInteract interact;
        public DataInterractElement from;
        public DataInterractElement to;
    }

    public class CBInteract
    {
        public int type;
        public CBInteractDetail detail;

        /// <summary>
        /// This class and the three below it can only be built with every field given; none of them
        /// has a parameterless constructor.
        /// </summary>
        public CBInteract(int type, CBInteractDetail detail)
        {
            this.type = type;
            this.detail = detail;
        }
    }

    public class CBInteractDetail
    {
        public string adType;

        public CBInteractDetail(string adType)
        {
            this.adType = adType;
        }
    }

    public class DataInterractElement
    {
        public string bundleID;
        public DataInterractElementInfo info;

        public DataInterractElement(string bundleID, DataInterractElementInfo info)
        {
            this.bundleID = bundleID;
            this.info = info;
        }
    }

    public class DataInterractElementInfo
    {
        public string OS;
        public string version;
        public string appName;
        public string link;

        public DataInterractElementInfo(string OS, string version, string appName, string link)
        {
            this.OS = OS;
            this.version = version;
            this.appName = appName;
            this.link = link;
        }
    }
}
