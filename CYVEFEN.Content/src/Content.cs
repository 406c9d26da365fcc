using System;
using CYVEFEN.Content.Framework;
using CYVEFEN.Content.Upgrades;

namespace CYVEFEN.Content
{
    /// <summary>
    /// The game's data, read from the content folder given to Init: objects/*.iff (objects and their semi-globals),
    /// catalog.txt, walls.txt, wallpapers.txt, floors.txt, upgrades/*.txt and avatar/outfits.txt. Without Init, or where a file is missing, it is empty.
    /// </summary>
    public class Content
    {
        private static Content INSTANCE;

        public string BasePath;
        public WorldObjectProvider WorldObjects;
        public WorldObjectCatalog WorldCatalog;
        public WorldWallProvider WorldWalls;
        public WorldPatternProvider WorldWallpapers;
        public WorldPatternProvider WorldFloors;
        public ObjectUpgradeProvider Upgrades;
        public AvatarOutfitProvider AvatarOutfits;
        public AvatarAppearanceProvider AvatarAppearances;
        public AvatarThumbnailProvider AvatarThumbnails;

        private Content(string basePath)
        {
            BasePath = basePath;
            WorldObjects = new WorldObjectProvider(basePath);
            WorldCatalog = new WorldObjectCatalog(basePath);
            WorldWalls = new WorldWallProvider(basePath);
            WorldWallpapers = new WorldPatternProvider(basePath, "wallpapers.txt");
            WorldFloors = new WorldPatternProvider(basePath, "floors.txt");
            Upgrades = new ObjectUpgradeProvider(basePath, CataloguePrice);
            AvatarOutfits = new AvatarOutfitProvider(basePath);
            AvatarAppearances = new AvatarAppearanceProvider(AvatarOutfits);
            AvatarThumbnails = new AvatarThumbnailProvider(AvatarOutfits, AvatarAppearances);
        }

        /// <summary>
        /// Loads the content from this folder; it replaces any content loaded before.
        /// </summary>
        public static void Init(string basePath)
        {
            INSTANCE = new Content(basePath);
        }

        public static Content Get()
        {
            if (INSTANCE == null) INSTANCE = new Content(null);
            return INSTANCE;
        }

        /// <summary>
        /// An object's price: the catalogue's, else its definition's, else null.
        /// </summary>
        private int? CataloguePrice(uint guid)
        {
            var item = WorldCatalog.GetItemByGUID(guid);
            if (item != null) return (int)item.Value.Price;
            var obj = WorldObjects.Get(guid);
            return obj?.OBJ != null ? obj.OBJ.Price : (int?)null;
        }
    }
}
