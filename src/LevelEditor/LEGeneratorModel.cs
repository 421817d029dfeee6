/*
 * Describes one generator: its id plus up to five optional condition sections (default, preset
 * queue, round, elim, keep), each with an enabled flag and a sub-model. Setting a flag to true
 * creates its sub-model on demand. Setting it to false leaves the sub-model in place, so
 * re-enabling brings back earlier edits unless Reset or Deserialize has cleared it. Deserialize
 * turns each flag on or off by whether its key exists, then reads or drops the sub-model.
 * Serialize writes each enabled section, removes the key of each disabled one, and reuses existing
 * nodes of a passed-in dict.
 */
using QuabeRex.Utils;
using System.Collections.Generic;

namespace LevelEditor
{
    public class LEGeneratorModel
    {
        private int _id;
        private LEGenDefaultModel _def;
        private LEGenPresetQueueModel _presetQueue;
        private LEGenRoundModel _round;
        private LEGenElimModel _elim;
        private LEGenKeepModel _keep;

        private bool _defaultEnabled;
        private bool _presetQueueEnabled;
        private bool _roundEnabled;
        private bool _elimEnabled;
        private bool _keepEnabled;

        // public

        public LEGeneratorModel(int id)
        {
            // Reset zeroes the id, so the id has to be assigned after it.
            Reset();
            _id = id;
        }

        public int id
        {
            get { return _id; }
        }

        public LEGenDefaultModel def
        {
            get { return _def; }
        }

        public LEGenPresetQueueModel presetQueue
        {
            get { return _presetQueue; }
        }

        public LEGenRoundModel round
        {
            get { return _round; }
        }

        public LEGenElimModel elim
        {
            get { return _elim; }
        }

        public LEGenKeepModel keep
        {
            get { return _keep; }
        }

        public bool defaultEnabled
        {
            get { return _defaultEnabled; }
            set {
                // Only true triggers creation. False keeps _def, and Serialize, which checks only
                // the flag, ignores it while disabled. The other four setters follow the same
                // pattern.
                _defaultEnabled = value;
                if (_defaultEnabled)
                {
                    if (_def == null)
                    {
                        _def = new LEGenDefaultModel(null);
                    }
                }
            }
        }

        public bool presetQueueEnabled
        {
            get { return _presetQueueEnabled; }
            set {
                _presetQueueEnabled = value;
                if (_presetQueueEnabled)
                {
                    if (_presetQueue == null)
                    {
                        _presetQueue = new LEGenPresetQueueModel(1, null);
                    }
                }
            }
        }

        public bool roundEnabled
        {
            get { return _roundEnabled; }
            set {
                _roundEnabled = value;
                if (_roundEnabled)
                {
                    if (_round == null)
                    {
                        _round = new LEGenRoundModel();
                    }
                }
            }
        }

        public bool elimEnabled
        {
            get { return _elimEnabled; }
            set {
                _elimEnabled = value;
                if (_elimEnabled)
                {
                    if (_elim == null)
                    {
                        _elim = new LEGenElimModel(null);
                    }
                }
            }
        }

        public bool keepEnabled
        {
            get { return _keepEnabled; }
            set {
                _keepEnabled = value;
                if (_keepEnabled)
                {
                    if (_keep == null)
                    {
                        _keep = new LEGenKeepModel(null);
                    }
                }
            }
        }

        // reset

        public void Reset()
        {
            // Clears every flag and drops every sub-model rather than resetting it.
            _id = 0;

            _defaultEnabled = false;
            _def = null;

            _presetQueueEnabled = false;
            _presetQueue = null;

            _roundEnabled = false;
            _round = null;

            _elimEnabled = false;
            _elim = null;

            _keepEnabled = false;
            _keep = null;
        }

        // json

        public void Deserialize(MTJSONObject data)
        {
            // Reset is not called, so existing sub-models are reused and filled in place when
            // their key is present.
            _id = data.GetInt("generatorID", 0);

            // generator conditions
            defaultEnabled = data["geneConditionDefault"] != null;
            // Assigning through the property above has already created _def if it was null, so it
            // exists before Deserialize is called; setting the field directly would skip that
            // creation.
            if (_defaultEnabled)
            {
                _def.Deserialize(data["geneConditionDefault"]);
            }
            else
            {
                // A missing key discards the sub-model, unlike setting the flag to false through
                // the property.
                _def = null;
            }

            presetQueueEnabled = data["geneConditionPresetQueue"] != null;
            if (_presetQueueEnabled)
            {
                _presetQueue.Deserialize(data["geneConditionPresetQueue"]);
            }
            else
            {
                _presetQueue = null;
            }

            elimEnabled = data["geneConditionElim"] != null;
            if (_elimEnabled)
            {
                _elim.Deserialize(data["geneConditionElim"]);
            }
            else
            {
                _elim = null;
            }

            roundEnabled = data["geneConditionRound"] != null;
            if (_roundEnabled)
            {
                _round.Deserialize(data["geneConditionRound"]);
            }
            else
            {
                _round = null;
            }

            keepEnabled = data["geneConditionKeep"] != null;
            if (_keepEnabled)
            {
                _keep.Deserialize(data["geneConditionKeep"]);
            }
            else
            {
                _keep = null;
            }
        }

        /// <summary>
        /// With no data a new dict is built. With an existing dict, the id is overwritten and each
        /// section node is updated in place or added, so unrelated keys are kept.
        /// </summary>
        public MTJSONObject Serialize(MTJSONObject data = null)
        {
            if (data == null)
            {
                data = MTJSONObject.CreateDict();
            }

            // generator data
            data.Set("generatorID", _id);

            // generator conditions
            if (_defaultEnabled)
            {
                // A node that is already present is reused so the keys the sub-model doesn't write
                // survive; otherwise a fresh node from the sub-model's own Serialize is added.
                var parser = data["geneConditionDefault"];
                if (parser != null)
                {
                    _def.Serialize(parser);
                }
                else
                {
                    data.Add("geneConditionDefault", _def.Serialize());
                }
            }
            else
            {
                // A disabled section's key is removed even if _def still holds data.
                data.Remove("geneConditionDefault");
            }

            if (_presetQueueEnabled)
            {
                var parser = data["geneConditionPresetQueue"];
                if (parser != null)
                {
                    _presetQueue.Serialize(parser);
                }
                else
                {
                    data.Add("geneConditionPresetQueue", _presetQueue.Serialize());
                }
            }
            else
            {
                data.Remove("geneConditionPresetQueue");
            }

            if (_roundEnabled)
            {
                var parser = data["geneConditionRound"];
                if (parser != null)
                {
                    _round.Serialize(parser);
                }
                else
                {
                    data.Add("geneConditionRound", _round.Serialize());
                }
            }
            else
            {
                data.Remove("geneConditionRound");
            }

            if (_elimEnabled)
            {
                var parser = data["geneConditionElim"];
                if (parser != null)
                {
                    _elim.Serialize(parser);
                }
                else
                {
                    data.Add("geneConditionElim", _elim.Serialize());
                }
            }
            else
            {
                data.Remove("geneConditionElim");
            }

            if (_keepEnabled)
            {
                var parser = data["geneConditionKeep"];
                if (parser != null)
                {
                    _keep.Serialize(parser);
                }
                else
                {
                    data.Add("geneConditionKeep", _keep.Serialize());
                }
            }
            else
            {
                data.Remove("geneConditionKeep");
            }

            return data;
        }
    }
}
