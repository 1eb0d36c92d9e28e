/*
 * Groups PpdModel sets by Version key; each set keeps distinct models per version.
 */
using System;
using System.Collections.Generic;

#nullable enable

namespace PrinterDriverCore.MacOs;

internal record PpdManufaturerRepository(Dictionary<Version, HashSet<PpdModel>> Version2PpdModel);
