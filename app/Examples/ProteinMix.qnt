quant method file 1
# An example quant method in the text format of stubs/OutsideLibraries/QuantReader.cs.
type: UV
name: Protein mix
description: UV multi-component quant
calibrated: true
lastupdate: 2026-11-30T10:15:00
revision: 3
range: 220 340
component: Protein | mg/mL | 2
component: DNA | ng/uL | 4
