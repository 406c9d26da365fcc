using System;
using CYVEFEN.Client.UI.Controls.Catalog;
using CYVEFEN.Client.UI.Framework;

namespace CYVEFEN.Client.UI.Panels
{
    // SKELETON
    public class UIUCP : UICachedContainer
    {
        public bool PellenorPicking;
        public int PellenorWalls = -1;
        public uint PellenorLotId;
        public bool PellenorCanUndo, PellenorCanRedo;
        public bool PellenorLotView;
        public void PellenorPickToggle() { }
        public void PellenorUndoClick(bool redo) { }
        public void PellenorLotPage() { }
        public void PellenorSetWalls(int mode) { }
        public void PellenorPickStop() { }
        public void PellenorUnpick() { }
        public bool PellenorShowInCatalogue(int mode, int category, Predicate<UICatalogElement> match) { return false; }
    }
}
