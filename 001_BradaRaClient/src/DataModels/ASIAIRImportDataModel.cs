/*
 * Models one import root by looking for its Autorun, Live, Plan and Preview subfolders and
 * building a child model for each one that exists. A child that reports no selection right after
 * construction is discarded, so a null child means its folder was absent or offered nothing to
 * import. Children hold this model as their parent and ask it to raise HaveSelection when their
 * flags change. SetSelection fans one mode out to whichever children remain.
 */
using System.IO;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;

namespace BradaRa.Client.DataModels
{
    public sealed class ASIAIRImportDataModel : BaseDataModel<string>
    {
        #region Fields

        private ASIAIRImportAutorunDataModel _autorun;

        private ASIAIRImportLiveDataModel _live;

        private ASIAIRImportPlanDataModel _plan;

        private ASIAIRImportPreviewDataModel _preview;

        #endregion

        #region Properties

        public ASIAIRImportAutorunDataModel Autorun => _autorun;

        /// <summary>
        /// Uses the non-short-circuit | so each existing child's HaveSelection is evaluated; the
        /// result is true when any one of them has something selected.
        /// </summary>
        public bool HaveSelection => (_autorun != null && _autorun.HaveSelection) |
                                     (_live != null && _live.HaveSelection) |
                                     (_plan != null && _plan.HaveSelection) |
                                     (_preview != null && _preview.HaveSelection);

        public ASIAIRImportLiveDataModel Live => _live;

        public ASIAIRImportPlanDataModel Plan => _plan;

        public ASIAIRImportPreviewDataModel Preview => _preview;

        #endregion

        #region Constructors

        public ASIAIRImportDataModel(string data) : base(data)
        {
            var autorunPath = Path.Combine(data, "Autorun");
            var livePath = Path.Combine(data, "Live");
            var planPath = Path.Combine(data, "Plan");
            var previewPath = Path.Combine(data, "Preview");

            if (Directory.Exists(autorunPath))
            {
                // Passes this while it is still being constructed; the child stores it for later
                // HaveSelection notifications and hands it on to its stacks.
                _autorun = new ASIAIRImportAutorunDataModel(autorunPath, this);
                if (_autorun.HaveSelection == false)
                {
                    _autorun = null;
                }
            }
            if (Directory.Exists(livePath))
            {
                _live = new ASIAIRImportLiveDataModel(livePath, this);
                if (_live.HaveSelection == false)
                {
                    _live = null;
                }
            }
            if (Directory.Exists(planPath))
            {
                _plan = new ASIAIRImportPlanDataModel(planPath, this);
                if (_plan.HaveSelection == false)
                {
                    _plan = null;
                }
            }
            if (Directory.Exists(previewPath))
            {
                _preview = new ASIAIRImportPreviewDataModel(previewPath, this);
                if (_preview.HaveSelection == false)
                {
                    _preview = null;
                }
            }
        }

        #endregion

        #region Mathods

        /// <summary>
        /// Null children are skipped, so the mode reaches only the folders kept at construction.
        /// </summary>
        public void SetSelection(SelectionModes state)
        {
            _autorun?.SetSelection(state);
            _live?.SetSelection(state);
            _plan?.SetSelection(state);
            _preview?.SetSelection(state);
        }

        #endregion
    }
}
