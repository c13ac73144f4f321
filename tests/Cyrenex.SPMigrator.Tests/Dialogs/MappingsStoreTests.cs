/*
 * Checks the permission level mapping store. SaveMappings writes entries keyed by a source::target
 * string into one JSON file; a save under a key already saved replaces that entry only,
 * GetSavedMappings returns null for an unknown key, and a mapping without a key is not written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrenex.SPMigrator.Services.Extensions;
using Cyrenex.SPMigrator.SKModels;
using Xunit;

namespace Cyrenex.SPMigrator.Tests.Dialogs
{
    /// <summary>The saved permission level mappings, as the mapping dialog saves them and the copy screens read them.</summary>
    public class MappingsStoreTests : IDisposable
    {
        /// <summary>
        /// The file sits in its own new folder so Dispose can delete the folder whole; the
        /// existence check covers the test that writes nothing.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "mappings-" + Guid.NewGuid().ToString("N"), "PermissionLevelMappings.json");

        public void Dispose()
        {
            if (Directory.Exists(Path.GetDirectoryName(_file)))
                Directory.Delete(Path.GetDirectoryName(_file), true);
        }

        /// <summary>
        /// Builds a message with one Contribute permission mapped to the given level, so each saved
        /// entry can be told apart by that level.
        /// </summary>
        private static PermissionLevelMappingMessage Mapping(string key, string mappedTo) => new PermissionLevelMappingMessage
        {
            Key = key,
            PermissionMappings = new List<SKPermission> { new SKPermission { Name = "Contribute", MappedPermissionLevel = mappedTo } }
        };

        [Fact]
        public void A_save_under_a_saved_key_replaces_it_and_other_pairs_stay()
        {
            MappingsStore.SaveMappings(MappingFor.PermissionLevel, Mapping("http://a::http://b", "Read"), _file);
            MappingsStore.SaveMappings(MappingFor.PermissionLevel, Mapping("http://a::http://c", "Edit"), _file);
            // Same pair as the first save with the source part upper-cased; reading Design back
            // under the lower-case key expects keys to match without case.
            MappingsStore.SaveMappings(MappingFor.PermissionLevel, Mapping("HTTP://A::http://b", "Design"), _file);

            Assert.Equal("Design", MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(_file, "http://a::http://b").PermissionMappings[0].MappedPermissionLevel);
            Assert.Equal("Edit", MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(_file, "http://a::http://c").PermissionMappings[0].MappedPermissionLevel);
            // An unknown source part gives null rather than an empty mapping.
            Assert.Null(MappingsStore.GetSavedMappings<PermissionLevelMappingMessage>(_file, "http://x::http://b"));
        }

        [Fact]
        public void A_mapping_without_a_key_is_not_saved()
        {
            // A null key is expected to be skipped before anything reaches disk, so not even the
            // file is created.
            MappingsStore.SaveMappings(MappingFor.PermissionLevel, Mapping(null, "Read"), _file);

            Assert.False(File.Exists(_file));
        }
    }
}
